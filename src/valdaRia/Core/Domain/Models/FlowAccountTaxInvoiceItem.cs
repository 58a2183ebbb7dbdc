/*
 * One line of a FlowAccount tax invoice; price, quantity, rate, discount and totals are all
 * strings, so arithmetic on them needs parsing first.
 */
namespace valdaRia.Core.Domain.Models;

public class FlowAccountTaxInvoiceItem
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string PricePerUnit { get; set; }
    public string Quantity { get; set; }
    public string UnitName { get; set; }
    public string VatRate { get; set; }
    public string DiscountAmount { get; set; }
    public string Total { get; set; }
    public string TotalTax { get; set; }
    public string GrandTotal { get; set; }
}
