// Stand-in for the Solrabex PGP library (not served by any registry): OpenPGP file encryption with BouncyCastle.
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;

namespace Solrabex.Cryptography.PGP;

public static class PgpHelper
{
    /// <summary>
    /// Encrypts <paramref name="inputFile"/> for <paramref name="key"/> (AES-256, ZIP-compressed
    /// literal data) into <paramref name="outputFile"/>, ASCII-armored when <paramref name="armor"/>,
    /// with a modification detection code when <paramref name="withIntegrityCheck"/>.
    /// </summary>
    public static void EncryptFile(string inputFile, string outputFile, PgpPublicKey key, bool armor, bool withIntegrityCheck)
    {
        ArgumentNullException.ThrowIfNull(key);
        using Stream fileOut = File.Create(outputFile);
        Stream output = armor ? new ArmoredOutputStream(fileOut) : fileOut;
        try
        {
            var encryptedDataGenerator = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, withIntegrityCheck, new SecureRandom());
            encryptedDataGenerator.AddMethod(key);
            using (var encryptedOut = encryptedDataGenerator.Open(output, new byte[1 << 16]))
            {
                var compressedDataGenerator = new PgpCompressedDataGenerator(CompressionAlgorithmTag.Zip);
                using (var compressedOut = compressedDataGenerator.Open(encryptedOut))
                {
                    PgpUtilities.WriteFileToLiteralData(compressedOut, PgpLiteralData.Binary, new FileInfo(inputFile), new byte[1 << 16]);
                }
            }
        }
        finally
        {
            if (armor)
            {
                output.Dispose();
            }
        }
    }
}
