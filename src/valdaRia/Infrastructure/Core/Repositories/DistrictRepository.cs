using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class DistrictRepository(ValdaRiaDbContext context) : IDistrictRepository
{
    public Task<District> GetDistrictByName(string provinceCode, string name) =>
        context.Districts.FirstOrDefaultAsync(d => d.ProvinceCode == provinceCode && d.DistrictName == name);

    public Task<List<District>> GetDistricts(string provinceCode) =>
        context.Districts.Where(d => d.ProvinceCode == provinceCode).OrderBy(d => d.DistrictCode).ToListAsync();
}
