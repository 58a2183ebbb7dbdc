/*
 * Charge of a header, with the same four string fields as the allowance.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class HSpecifiedTradeCharge
{
    public string ChargeIndicator { get; set; }
    public string ActualAmount { get; set; }
    public string ReasonCode { get; set; }
    public string Reason { get; set; }
}
