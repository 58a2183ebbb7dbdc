/*
 * Finds one Province by name or lists every province.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IProvinceRepository
{
    Task<Province> GetProvinceByName(string name);
    Task<List<Province>> GetProvinces();
}
