/*
 * Every amount, quantity and rate is a string, so values are stored exactly as given and any
 * arithmetic must parse them first. ValdaRiaDbContext makes these items owned by JobTaskDetail and
 * keys them by the parent's EtaxNo and DocumentNo plus LineId, so a LineId must be unique within
 * one document.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

/// <summary>
/// Line item of a <see cref="JobTaskDetail"/>, kept as the text values of the generated document.
/// </summary>
public class JobTaskDetailItem
{
    public string LineId { get; set; }
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string ChargeAmount { get; set; }
    public string BilledQuantity { get; set; }
    public string BilledQuantityUnit { get; set; }
    public string TypeCode { get; set; }
    public string CalculatedRate { get; set; }
    public string BasisAmount { get; set; }
    public string CalculatedAmount { get; set; }
    public string ChargeIndicator { get; set; }
    public string ActualAmount { get; set; }
    public string ReasonCode { get; set; }
    public string Reason { get; set; }
    public string TaxTotalAmount { get; set; }
    public string NetLineTotalAmount { get; set; }
    public string NetIncludingTaxesLineTotalAmount { get; set; }
}
