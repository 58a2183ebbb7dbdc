using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class ProvinceRepository(ValdaRiaDbContext context) : IProvinceRepository
{
    public Task<Province> GetProvinceByName(string name) =>
        context.Provinces.FirstOrDefaultAsync(p => p.ProvinceName == name);

    public Task<List<Province>> GetProvinces() =>
        context.Provinces.OrderBy(p => p.ProvinceCode).ToListAsync();
}
