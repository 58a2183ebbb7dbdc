/*
 * Another document, referred to by id, issue date and type code.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class HAdditionalReferencedDocument
{
    public string IssueAssignedId { get; set; }
    public string IssueDateTime { get; set; }
    public string ReferenceTypeCode { get; set; }
}
