/*
 * A company's named PDF template, keyed by PdfTemplateId by convention, with an active flag.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class PdfTemplate
{
    public int PdfTemplateId { get; set; }
    public string CompanyCode { get; set; }
    public string TemplateName { get; set; }
    public bool IsActive { get; set; }
}
