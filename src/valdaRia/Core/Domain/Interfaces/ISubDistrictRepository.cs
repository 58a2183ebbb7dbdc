/*
 * Finds one SubDistrict by name, or lists them all, within a district code.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ISubDistrictRepository
{
    Task<SubDistrict> GetSubDistrictByName(string districtCode, string name);
    Task<List<SubDistrict>> GetSubDistricts(string districtCode);
}
