/*
 * Receipt form, with the same fields as the invoice forms.
 */
namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Form input of a receipt.
/// </summary>
public class ReceiptViewModel
{
    public string SellerKey { get; set; }
    public string BranchCode { get; set; }
    public string TemplateToken { get; set; }
    public string DocumentNo { get; set; }
    public string IssueDateTime { get; set; }
    public string CreatedDate { get; set; }
    public string Email { get; set; }
    public string Mobile { get; set; }
    public BuyerDetail BuyerDetail { get; set; }
    public List<ItemProduct> ItemProducts { get; set; }
    public DisCount DisCount { get; set; }
    /// <summary>
    /// Totals stay strings beside decimal line amounts; this type does no conversion and no sum
    /// check.
    /// </summary>
    public string TotalItemAmount { get; set; }
    public string TaxBasisTotalAmount { get; set; }
    public string TaxTotalAmount { get; set; }
    public string GrandTotal { get; set; }
    public bool IncludedVAT { get; set; }
    public string Remark { get; set; }
}
