namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Form input of a replacement tax invoice; lines and totals come from the replaced document.
/// </summary>
public class ReplacedTaxInvoiceViewModel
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
    public string Reason { get; set; }
    public string ReasonCode { get; set; }
    public ReferenceDocument ReferenceDocument { get; set; }
    public string Remark { get; set; }
}
