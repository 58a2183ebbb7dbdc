/*
 * Fetches a Company by a generic key, Guid or code, or queries all companies.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ICompanyRepository
{
    Task<Company> GetByIdAsync<TKey>(TKey id);
    Task<Company> GetByGuid(Guid guid);
    Task<Company> GetByCompanyCode(string companyCode);
    IQueryable<Company> GetAll();
}
