using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class TemplateTokenRepository(ValdaRiaDbContext db) : ITemplateTokenRepository
{
    public Task<TemplateToken> GetByToken(string token) => db.TemplateTokens.FirstOrDefaultAsync(t => t.Token == token);

    public Task<TemplateToken> GetByProductCode(string productCode) => db.TemplateTokens.FirstOrDefaultAsync(t => t.ProductCode == productCode);

    public async Task<Dictionary<string, TemplateToken>> GetByProductCodes(List<string> productCodes) =>
        (await db.TemplateTokens.Where(t => productCodes.Contains(t.ProductCode)).ToListAsync()).DistinctBy(t => t.ProductCode).ToDictionary(t => t.ProductCode);

    public Task<string> GetFirstTokenByCompanyCodeAsync(string companyCode) =>
        db.TemplateTokens.Where(t => t.CompanyCode == companyCode).OrderBy(t => t.Token).Select(t => t.Token).FirstOrDefaultAsync();

    public IQueryable<TemplateToken> GetAll() => db.TemplateTokens;
}
