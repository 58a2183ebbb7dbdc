/*
 * Loads a PdfTemplate by id, or its active content for a nullable template id, a language and a
 * company.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IPdfTemplateRepository
{
    Task<PdfTemplateContent> GetActiveTemplateContentByTemplateIdAndLanguageAsync(int? templateId, string languageCode, string companyCode);
    Task<PdfTemplate> GetByIdAsync(int id);
}
