/*
 * Looks up TemplateToken records by token or product code, returns a string-keyed dictionary for a
 * list of product codes, gives a company's first token, or queries all.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ITemplateTokenRepository
{
    Task<TemplateToken> GetByToken(string token);
    Task<TemplateToken> GetByProductCode(string productCode);
    Task<Dictionary<string, TemplateToken>> GetByProductCodes(List<string> productCodes);
    Task<string> GetFirstTokenByCompanyCodeAsync(string companyCode);
    IQueryable<TemplateToken> GetAll();
}
