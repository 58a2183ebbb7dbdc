/*
 * Finds a PdfTemplateSetting by company profile id, passed as a string, and document code.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IPdfTemplateSettingRepository
{
    Task<PdfTemplateSetting> GetByCompanyProfileIdAndDocumentCodeAsync(string companyProfileId, string documentCode);
}
