/*
 * Looks up one District by name, or lists them all, within a province code.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IDistrictRepository
{
    Task<District> GetDistrictByName(string provinceCode, string name);
    Task<List<District>> GetDistricts(string provinceCode);
}
