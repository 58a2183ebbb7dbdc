using System.Security.Cryptography;
using System.Text;

namespace valdaRia.Core.Domain.Helpers;

public static class EncryptionHelper
{
    // Environment variable holding the key: Base64 of 16, 24 or 32 bytes.
    private const string KeyVariable = "VALDARIA_ENCRYPTION_KEY";

    /// <summary>
    /// Decrypts Base64 text made of a 16-byte IV followed by the AES-CBC (PKCS7) cipher text of a
    /// UTF-8 string.
    /// </summary>
    public static string Decrypt(string cipherText)
    {
        if (string.IsNullOrEmpty(cipherText))
        {
            return cipherText;
        }

        var key = Environment.GetEnvironmentVariable(KeyVariable);
        if (string.IsNullOrEmpty(key))
        {
            throw new InvalidOperationException($"{KeyVariable} is not set.");
        }

        var data = Convert.FromBase64String(cipherText);
        using var aes = Aes.Create();
        aes.Key = Convert.FromBase64String(key);
        var iv = data.AsSpan(0, 16);
        var plain = aes.DecryptCbc(data.AsSpan(16), iv, PaddingMode.PKCS7);
        return Encoding.UTF8.GetString(plain);
    }
}
