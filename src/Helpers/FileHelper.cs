/*
 * Copies a file to a destination path, creating the target folder first, or PGP-encrypts it when a
 * key pair is supplied. CopyFileAsync chooses the route. With no key pair it does a retried stream
 * copy through CopyAsync or a storage-service copy. With a key pair it encrypts to the output name
 * plus the key pair's extension.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.StringUtils;
using Solrabex.Cryptography.PGP;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Polly;

namespace valdaRia.Core.Generator.Helpers
{
    public static class FileHelper
    {
        public static async Task CopyAsync(string source, string destination, bool overwrite = false)
        {
            // When overwrite is false and the destination already exists, the method returns
            // without opening the source.
            if (!overwrite && File.Exists(destination))
                return;

            if (!destination.IsUncPath())
                destination = Path.GetFullPath(destination);
            CreateDirectoryIfNotExist(destination);
            // Only IOExceptions whose message says the file is used by another process are
            // retried. There are up to 10 retries, waiting 1, 2, … 10 seconds (55 seconds in
            // total), and any other exception propagates immediately.
            await Policy.Handle<IOException>(ex => ex.Message.Contains("being used by another process"))
                .WaitAndRetryAsync(10, time => TimeSpan.FromSeconds(time))
                .ExecuteAsync(async () =>
                {
                    // FileShare.ReadWrite lets the source be read while another process still has
                    // it open for writing.
                    await using var sourceStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    await using var destinationStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.Read);
                    await sourceStream.CopyToAsync(destinationStream);
                });
        }

        public static async Task CopyFileAsync(string file, string outputFileName, KeyPair keyPair, PgpPublicKey pgpPublicKey, IStorageService storageService = null)
        {
            if (!outputFileName.IsUncPath())
                outputFileName = Path.GetFullPath(outputFileName);

            if (keyPair == null)
            {
                if (storageService == null)
                {
                    await CopyAsync(file, outputFileName, true);
                }
                else
                {
                    await storageService.CopyAsync(file, outputFileName, true);

                    // For any provider other than Local, the file is also copied to outputFileName
                    // on the local file system after the storage copy.
                    if (storageService.Type != StorageProvider.Local)
                        await CopyAsync(file, outputFileName, true);
                }
            }
            else
            {
                CreateDirectoryIfNotExist(outputFileName);
                // storageService is ignored here, and the encrypted file is written to
                // outputFileName with keyPair.FileExtension appended.
                PgpHelper.EncryptFile(file, outputFileName + keyPair.FileExtension, pgpPublicKey, true, true);
            }
        }

        private static void CreateDirectoryIfNotExist(string path)
        {
            var directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }
    }
}
