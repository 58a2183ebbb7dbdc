// Stand-in for the Solrabex PGP library (not served by any registry): reads OpenPGP keys with BouncyCastle.
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace Solrabex.Cryptography.PGP.Keys;

public static class PgpEncryptionKeys
{
    /// <summary>
    /// Reads an armored or binary public key ring and returns its first key usable for encryption.
    /// </summary>
    public static PgpPublicKey ReadPublicKey(Stream input)
    {
        using var decoderStream = PgpUtilities.GetDecoderStream(input);
        var bundle = new PgpPublicKeyRingBundle(decoderStream);
        foreach (PgpPublicKeyRing keyRing in bundle.GetKeyRings())
        {
            foreach (PgpPublicKey key in keyRing.GetPublicKeys())
            {
                if (key.IsEncryptionKey && !key.HasRevocation())
                {
                    return key;
                }
            }
        }

        throw new ArgumentException("No encryption key found in the public key ring.", nameof(input));
    }
}
