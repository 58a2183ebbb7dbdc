/*
 * Holds the document-level fields of a header as plain strings, dates and codes included, so this
 * type does no parsing or format checking.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class HExchangedDocument
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string TypeCode { get; set; }
    public string IssueDateTime { get; set; }
    public string Purpose { get; set; }
    public string PurposeCode { get; set; }
    public string CreationDateTime { get; set; }
    public string Subject { get; set; }
    public string Content { get; set; }
    public string LanguageCode { get; set; }
}
