/*
 * Read-only lookups on the address tables through the ValdaRiaDbContext passed to the primary
 * constructor. Single lookups return the first match or null; list lookups return every row whose
 * code is in the given list. All of them honour the cancellation token.
 */
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class AddressV2Repository(ValdaRiaDbContext context) : IAddressV2Repository
{
    /// <summary>
    /// A key lookup written as a query, so it always goes to the database instead of returning an
    /// entity the context already tracks.
    /// </summary>
    public Task<Province> GetProvinceByCodeAsync(string code, CancellationToken cancellationToken) =>
        context.Provinces.FirstOrDefaultAsync(p => p.ProvinceCode == code, cancellationToken);

    public Task<District> GetDistrictByCodeAsync(string code, CancellationToken cancellationToken) =>
        context.Districts.FirstOrDefaultAsync(d => d.DistrictCode == code, cancellationToken);

    public Task<SubDistrict> GetSubDistrictByCodeAsync(string code, CancellationToken cancellationToken) =>
        context.SubDistricts.FirstOrDefaultAsync(s => s.SubDistrictCode == code, cancellationToken);

    /// <summary>The first post with this post code, with its sub-district, district and province.</summary>
    public Task<Post> GetZipCodeByCodeAsync(string postCode, CancellationToken cancellationToken) =>
        context.Posts.Include(p => p.SubDistrictCodeNavigation).ThenInclude(s => s.DistrictCodeNavigation).ThenInclude(d => d.ProvinceCodeNavigation)
            .OrderBy(p => p.SubDistrictCode).FirstOrDefaultAsync(p => p.PostCode == postCode, cancellationToken);

    /// <summary>
    /// codes.Contains becomes an SQL set match: an empty list returns no rows, and a code listed
    /// twice still returns its row once.
    /// </summary>
    public async Task<IEnumerable<Province>> GetProvincesListByCodeAsync(List<string> codes, CancellationToken cancellationToken) =>
        await context.Provinces.Where(p => codes.Contains(p.ProvinceCode)).ToListAsync(cancellationToken);

    public async Task<IEnumerable<District>> GetDistrictsListByCodeAsync(List<string> codes, CancellationToken cancellationToken) =>
        await context.Districts.Where(d => codes.Contains(d.DistrictCode)).ToListAsync(cancellationToken);

    public async Task<IEnumerable<SubDistrict>> GetSubDistrictsListByCodeAsync(List<string> codes, CancellationToken cancellationToken) =>
        await context.SubDistricts.Where(s => codes.Contains(s.SubDistrictCode)).ToListAsync(cancellationToken);
}
