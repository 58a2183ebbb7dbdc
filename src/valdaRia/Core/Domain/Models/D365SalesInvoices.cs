/*
 * A sales invoice header holding an id, number, date, status, currency code and a
 * prices-include-tax flag, with decimal discount and totals excluding tax, of tax and including
 * tax, and nested lines and customer.
 */
namespace valdaRia.Core.Domain.Models;

/// <summary>
/// A Business Central sales invoice with its lines and customer expanded.
/// </summary>
public class D365SalesInvoices
{
    public string Id { get; set; }
    public string Number { get; set; }
    public DateTime InvoiceDate { get; set; }
    public bool PricesIncludeTax { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal TotalAmountExcludingTax { get; set; }
    public decimal TotalTaxAmount { get; set; }
    public decimal TotalAmountIncludingTax { get; set; }
    public string Status { get; set; }
    public string CurrencyCode { get; set; }
    /// <summary>
    /// Lines and Customer are reference types, so both stay null unless they are set.
    /// </summary>
    public List<D365SalesInvoiceLine> SalesInvoiceLines { get; set; }
    public D365Customer Customer { get; set; }
}
