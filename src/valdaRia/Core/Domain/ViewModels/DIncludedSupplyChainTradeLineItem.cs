/*
 * Product of one line: line id, product id, name, description, charge amount and billed quantity
 * with its unit, all as text.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class DIncludedSupplyChainTradeLineItem
{
    public string LineId { get; set; }
    public string Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public string ChargeAmount { get; set; }
    public string BilledQuantity { get; set; }
    public string BilledQuantityUnit { get; set; }
}
