/*
 * One FlowAccount tax invoice with its contact details, totals and item lines; only PublishedOn is
 * typed, and every amount and flag stays text.
 */
namespace valdaRia.Core.Domain.Models;

public class FlowAccountTaxInvoice
{
    public string DocumentSerial { get; set; }
    public DateTime PublishedOn { get; set; }
    public string Status { get; set; }
    public string ContactName { get; set; }
    public string ContactTaxId { get; set; }
    public string ContactBranch { get; set; }
    public string ContactGroup { get; set; }
    public string ContactAddress { get; set; }
    public string ContactZipCode { get; set; }
    public string ContactNumber { get; set; }
    public string ContactEmail { get; set; }
    public string IsVat { get; set; }
    public string DiscountAmount { get; set; }
    /// <summary>
    /// Totals arrive as strings, so any check that they add up must parse them first.
    /// </summary>
    public string TotalWithoutVat { get; set; }
    public string VatableAmount { get; set; }
    public string VatAmount { get; set; }
    public string GrandTotal { get; set; }
    public List<FlowAccountTaxInvoiceItem> Items { get; set; }
}
