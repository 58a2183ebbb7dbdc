using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Generator.Helpers;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Storage;

/// <summary>
/// Storage in a local folder: relative paths and keys resolve under the root, absolute paths are
/// used as they are.
/// </summary>
public class LocalStorageService : IStorageService
{
    private readonly string rootPath;

    public LocalStorageService(string rootPath) => this.rootPath = rootPath;

    public StorageProvider Type => StorageProvider.Local;

    public Task CopyAsync(string source, string destination, bool overwrite)
        => FileHelper.CopyAsync(source, Resolve(destination), overwrite);

    public async Task WriteFullPathAsync(string path, byte[] content)
    {
        var target = Resolve(path);
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        await File.WriteAllBytesAsync(target, content);
    }

    /// <summary>
    /// Writes to {root}/{prefix}/{relativePath}, the layout the readers use (e.g. "Logo/{TaxId}/logo/...").
    /// </summary>
    public async Task<bool> WriteAsync(string companyCode, StorageR2PreFix prefix, string relativePath, byte[] content, CancellationToken cancellationToken)
    {
        var target = Resolve(Path.Combine(prefix.ToString(), relativePath));
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        await File.WriteAllBytesAsync(target, content, cancellationToken);
        return true;
    }

    public async Task ReadFileAsync(StorageFileInfo fileInfo)
    {
        await using var stream = File.OpenRead(Resolve(fileInfo.Path));
        await stream.CopyToAsync(fileInfo.Content);
    }

    public void Dispose()
    {
    }

    private string Resolve(string path) => Path.GetFullPath(Path.Combine(rootPath, path));
}
