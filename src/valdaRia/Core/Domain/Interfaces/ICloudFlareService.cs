using valdaRia.Core.Domain.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ICloudFlareService
{
    /// <summary>
    /// The stored XML of a document, or null when there is none.
    /// </summary>
    Task<CloudFlareFileInfo> GetCloudFlareFile(string eTaxNo, string documentNo, string companyCode);
}
