using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class SubDistrictRepository(ValdaRiaDbContext context) : ISubDistrictRepository
{
    public Task<SubDistrict> GetSubDistrictByName(string districtCode, string name) =>
        context.SubDistricts.FirstOrDefaultAsync(s => s.DistrictCode == districtCode && s.SubDistrictName == name);

    public Task<List<SubDistrict>> GetSubDistricts(string districtCode) =>
        context.SubDistricts.Where(s => s.DistrictCode == districtCode).OrderBy(s => s.SubDistrictCode).ToListAsync();
}
