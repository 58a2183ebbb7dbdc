/*
 * Cancellable address lookups by code: a single province, district, sub-district or post record,
 * and sequences of provinces, districts or sub-districts for a list of codes.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces.V2;

public interface IAddressV2Repository
{
    Task<Province> GetProvinceByCodeAsync(string code, CancellationToken cancellationToken);
    Task<District> GetDistrictByCodeAsync(string code, CancellationToken cancellationToken);
    Task<SubDistrict> GetSubDistrictByCodeAsync(string code, CancellationToken cancellationToken);
    Task<Post> GetZipCodeByCodeAsync(string postCode, CancellationToken cancellationToken);
    /// <summary>
    /// The batch variants take a list of codes, so many records come back from one call; there is
    /// no batch variant for post records.
    /// </summary>
    Task<IEnumerable<Province>> GetProvincesListByCodeAsync(List<string> codes, CancellationToken cancellationToken);
    Task<IEnumerable<District>> GetDistrictsListByCodeAsync(List<string> codes, CancellationToken cancellationToken);
    Task<IEnumerable<SubDistrict>> GetSubDistrictsListByCodeAsync(List<string> codes, CancellationToken cancellationToken);
}
