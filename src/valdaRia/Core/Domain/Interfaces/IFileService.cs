/*
 * Does file work by path: copying, existence checks, reading text, writing bytes, creating
 * directories, deleting and encrypting a file, all asynchronous, plus reading a file's size
 * synchronously.
 */
using System.Text;
using Org.BouncyCastle.Bcpg.OpenPgp;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IFileService
{
    Task CopyAsync(string source, string destination, bool overwrite = false, bool deferRetryOnFailure = false);
    /// <summary>
    /// This copy variant takes an optional key pair, an optional PGP public key and an optional
    /// storage service, and each of them may be null.
    /// </summary>
    Task CopyFileAsync(string source, string destination, KeyPair? keyPair, PgpPublicKey? pgpPublicKey, IStorageService? storageService = null, bool deferRetryOnFailure = false);
    Task<bool> ExistsAsync(string path);
    Task<string> ReadAllTextAsync(string path, Encoding? encoding = null, CancellationToken cancellationToken = default);
    Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken cancellationToken = default);
    Task CreateDirectoryAsync(string path);
    Task DeleteAsync(string path);
    Task SimpleEncryptAsync(string filePath);
    long GetFileSize(string path);
}
