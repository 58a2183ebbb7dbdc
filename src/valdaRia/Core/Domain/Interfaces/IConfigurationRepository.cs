/*
 * Looks up a Configuration by ConfigType id, as a whole row or as its string value.
 */
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IConfigurationRepository
{
    Task<Configuration> GetById(ConfigType id);
    Task<string> GetValueByIdAsync(ConfigType id);
}
