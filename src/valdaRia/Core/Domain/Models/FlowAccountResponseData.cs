/*
 * Page body: TotalDocument, held as text, and the page's invoices.
 */
namespace valdaRia.Core.Domain.Models;

public class FlowAccountResponseData
{
    public string TotalDocument { get; set; }
    public List<FlowAccountTaxInvoice> List { get; set; }
}
