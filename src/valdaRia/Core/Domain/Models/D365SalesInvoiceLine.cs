/*
 * One item of D365SalesInvoices.SalesInvoiceLines: a sequence, object number and description, then
 * quantity, price, discount, tax percent and tax and line amounts as decimals, plus a unit of
 * measure object.
 */
namespace valdaRia.Core.Domain.Models;

public class D365SalesInvoiceLine
{
    public int Sequence { get; set; }
    public string LineObjectNumber { get; set; }
    public string Description { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal AmountExcludingTax { get; set; }
    public decimal TaxPercent { get; set; }
    public decimal TotalTaxAmount { get; set; }
    public decimal AmountIncludingTax { get; set; }
    public D365UnitOfMeasure UnitOfMeasure { get; set; }
}
