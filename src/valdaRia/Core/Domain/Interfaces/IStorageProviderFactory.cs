/*
 * Builds an IStorageService for a company, from an output path or, as the CloudFlare variant, from
 * a tax id.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IStorageProviderFactory
{
    Task<IStorageService> CreateStorageProviderAsync(Company company, string outputPath);
    Task<IStorageService> CreateCloudFlareStorageProviderAsync(Company company, string taxId);
}
