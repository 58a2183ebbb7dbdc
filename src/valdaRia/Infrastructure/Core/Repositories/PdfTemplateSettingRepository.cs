using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class PdfTemplateSettingRepository(ValdaRiaDbContext context) : IPdfTemplateSettingRepository
{
    /// <summary>The newest setting of the profile for the document code.</summary>
    public Task<PdfTemplateSetting> GetByCompanyProfileIdAndDocumentCodeAsync(string companyProfileId, string documentCode) =>
        context.PdfTemplateSettings.Where(s => s.CompanyProfileId.ToString() == companyProfileId && s.DocumentCode == documentCode)
            .OrderByDescending(s => s.DateCreated).FirstOrDefaultAsync();
}
