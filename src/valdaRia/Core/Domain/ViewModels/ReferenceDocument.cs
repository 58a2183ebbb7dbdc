namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Document referred to by a credit note, debit note or replacement.
/// </summary>
public class ReferenceDocument
{
    public string ReferenceNo { get; set; }
    public string ReferenceCode { get; set; }
    public string IssueDateTime { get; set; }
}
