using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class CompanyRepository(ValdaRiaDbContext db) : ICompanyRepository
{
    public async Task<Company> GetByIdAsync<TKey>(TKey id) => await db.Companies.FindAsync(id);

    public Task<Company> GetByGuid(Guid guid) => db.Companies.FirstOrDefaultAsync(c => c.GuId == guid);

    public Task<Company> GetByCompanyCode(string companyCode) => db.Companies.FirstOrDefaultAsync(c => c.CompanyCode == companyCode);

    public IQueryable<Company> GetAll() => db.Companies;
}
