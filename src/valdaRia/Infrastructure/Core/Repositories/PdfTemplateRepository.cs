using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class PdfTemplateRepository(ValdaRiaDbContext context) : IPdfTemplateRepository
{
    /// <summary>
    /// The newest active content in the language, of an active template of the company.
    /// </summary>
    public Task<PdfTemplateContent> GetActiveTemplateContentByTemplateIdAndLanguageAsync(int? templateId, string languageCode, string companyCode) =>
        context.PdfTemplateContents
            .Where(c => c.PdfTemplateId == templateId && c.LanguageCode == languageCode && c.IsActive
                && context.PdfTemplates.Any(t => t.PdfTemplateId == c.PdfTemplateId && t.CompanyCode == companyCode && t.IsActive))
            .OrderByDescending(c => c.Version).FirstOrDefaultAsync();

    public Task<PdfTemplate> GetByIdAsync(int id) => context.PdfTemplates.FirstOrDefaultAsync(t => t.PdfTemplateId == id);
}
