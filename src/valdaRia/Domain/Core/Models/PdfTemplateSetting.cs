/*
 * Links a company profile and a document code to a template id, which may be null, and records
 * when the link was created.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class PdfTemplateSetting
{
    public int PdfTemplateSettingId { get; set; }
    public int? TemplateId { get; set; }
    public string CompanyCode { get; set; }
    public int CompanyProfileId { get; set; }
    public string DocumentCode { get; set; }
    public DateTime DateCreated { get; set; }
}
