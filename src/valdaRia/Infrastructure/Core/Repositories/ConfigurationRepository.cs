using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class ConfigurationRepository(ValdaRiaDbContext db) : IConfigurationRepository
{
    public Task<Configuration> GetById(ConfigType id) => db.Configurations.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id);

    public async Task<string> GetValueByIdAsync(ConfigType id) => (await GetById(id))?.Value;
}
