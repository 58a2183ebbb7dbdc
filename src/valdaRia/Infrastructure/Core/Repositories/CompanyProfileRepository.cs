using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

/// <summary>
/// A profile's CompanyCode is the profile code: the code of its company followed by the profile's
/// own digits, so a company code finds all of its profiles and a profile code finds that one.
/// </summary>
public class CompanyProfileRepository(ValdaRiaDbContext db) : ICompanyProfileRepository
{
    public Task<CompanyProfile> GetByCompanyProfileId(int companyProfileId) => db.CompanyProfiles.FirstOrDefaultAsync(p => p.CompanyProfileId == companyProfileId);

    public Task<List<CompanyProfile>> GetByCompanyCode(string companyCode) => db.CompanyProfiles.Where(p => p.CompanyCode.StartsWith(companyCode)).ToListAsync();

    public Task<List<CompanyProfile>> GetByMainCompanyGuid(Guid guid) => db.CompanyProfiles.Where(p => p.TenantId == guid).ToListAsync();

    public Task<CompanyProfile> GetByBranchNo(string taxId, string branchNo) => db.CompanyProfiles.FirstOrDefaultAsync(p => p.TaxId == taxId && p.BranchNo == branchNo);

    public Task<CompanyProfile> GetCompanyProfileByTaxId(string taxId, string companyCode) =>
        db.CompanyProfiles.FirstOrDefaultAsync(p => p.TaxId == taxId && p.CompanyCode.StartsWith(companyCode));

    public async Task<IEnumerable<CompanyProfile>> GetCompanyProfilesByCompanyCodeAsync(string companyCode) => await GetByCompanyCode(companyCode);

    public Task<List<CompanyProfile>> GetProfilesByTaxIdAsync(string taxId) => db.CompanyProfiles.Where(p => p.TaxId == taxId).ToListAsync();
}
