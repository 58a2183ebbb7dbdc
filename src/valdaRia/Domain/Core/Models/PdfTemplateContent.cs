/*
 * One content version of a PdfTemplate for a language: the raw content text, a version number, an
 * active flag and an optional display template id.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class PdfTemplateContent
{
    public int PdfTemplateContentId { get; set; }
    public int PdfTemplateId { get; set; }
    public int? DisplayTemplateId { get; set; }
    public string LanguageCode { get; set; }
    public bool IsActive { get; set; }
    public int Version { get; set; }
    public string RawContent { get; set; }
}
