using Microsoft.Extensions.Configuration;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Storage;

/// <summary>
/// Gives every company the local folder named by the "Storage:RootPath" setting ("storage" under
/// the working directory when unset); the object-storage paths the callers build resolve under it.
/// </summary>
public class StorageProviderFactory : IStorageProviderFactory
{
    private readonly string rootPath;

    public StorageProviderFactory(IConfiguration configuration)
    {
        rootPath = Path.GetFullPath(configuration["Storage:RootPath"] ?? "storage");
    }

    public Task<IStorageService> CreateStorageProviderAsync(Company company, string outputPath)
        => Task.FromResult<IStorageService>(new LocalStorageService(rootPath));

    public Task<IStorageService> CreateCloudFlareStorageProviderAsync(Company company, string taxId)
        => Task.FromResult<IStorageService>(new LocalStorageService(rootPath));
}
