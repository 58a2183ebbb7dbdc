using System.Text;
using Org.BouncyCastle.Bcpg.OpenPgp;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IFileService
{
    Task AppendAllLinesAsync(string path, IEnumerable<string> contents, Encoding? encoding = null, CancellationToken cancellationToken = default);
    Task AppendAllTextAsync(string path, string contents, Encoding? encoding = null, CancellationToken cancellationToken = default);
    Task CopyAsync(string source, string destination, bool overwrite = false, bool deferRetryOnFailure = false);
    Task CopyFileAsync(string source, string destination, KeyPair? keyPair, PgpPublicKey? pgpPublicKey, IStorageService? storageService = null, bool deferRetryOnFailure = false);
    Task<bool> ExistsAsync(string path);
    Task<byte[]?> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default);
    Task<string> ReadAllTextAsync(string path, Encoding? encoding = null, CancellationToken cancellationToken = default);
    Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken cancellationToken = default);
    Task WriteAllLinesAsync(string path, IEnumerable<string> contents, Encoding? encoding = null, CancellationToken cancellationToken = default);
    Task WriteAllTextAsync(string path, string contents, Encoding? encoding = null, CancellationToken cancellationToken = default);
    Task CreateDirectoryAsync(string path);
    Task DeleteAsync(string path);
    bool Exists(string path);
    Task SimpleEncryptAsync(string filePath);
    Task<MemoryStream?> SimpleDecryptAsync(string filePath);
    Task<MemoryStream> DecompressFileAsync(string filePath, string encryptionKey);
    Task CompressFileAsync(string sourceFile, string outputFileName, bool deleteSourceFile = false, string? password = null);
    Task<string[]> GetFilesAsync(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly);
    long GetFileSize(string path);
    Task<string> CalculateChecksumAsync(string filePath);
    Task<bool> VerifyFileIntegrityAsync(string sourceFile, string destinationFile);
}
