/*
 * A disposable storage backend that reports its StorageProvider type and copies, writes and reads
 * files; WriteAsync places content under a company code, a top-level prefix and a relative path
 * and returns success as a bool.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IStorageService : IDisposable
{
    StorageProvider Type { get; }

    Task CopyAsync(string source, string destination, bool overwrite);
    Task WriteFullPathAsync(string path, byte[] content);
    Task<bool> WriteAsync(string companyCode, StorageR2PreFix prefix, string relativePath, byte[] content, CancellationToken cancellationToken);
    /// <summary>
    /// Reads the file at fileInfo's path into its content.
    /// </summary>
    Task ReadFileAsync(StorageFileInfo fileInfo);
}
