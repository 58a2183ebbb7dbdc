/*
 * Loads CompanyProfile records by profile id, company code, main company Guid, tax id with branch
 * number or company code, or tax id alone; single lookups return one profile, the others lists or
 * sequences.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ICompanyProfileRepository
{
    Task<CompanyProfile> GetByCompanyProfileId(int companyProfileId);
    Task<List<CompanyProfile>> GetByCompanyCode(string companyCode);
    Task<List<CompanyProfile>> GetByMainCompanyGuid(Guid guid);
    Task<CompanyProfile> GetByBranchNo(string taxId, string branchNo);
    Task<CompanyProfile> GetCompanyProfileByTaxId(string taxId, string companyCode);
    Task<IEnumerable<CompanyProfile>> GetCompanyProfilesByCompanyCodeAsync(string companyCode);
    Task<List<CompanyProfile>> GetProfilesByTaxIdAsync(string taxId);
}
