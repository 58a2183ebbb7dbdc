// Stand-in for the Solrabex HSM library (not served by any registry): settings of the software
// stand-in for the HSM, bound by AddHsmCore from the configuration section it is given.
namespace Solrabex.Hsm.Domain;

public class HsmSettings
{
    /// <summary>The partition ("slot") that holds the signing key.</summary>
    public int PartitionNo { get; set; } = 1;

    /// <summary>The label of the signing certificate; also its subject CN when one is made.</summary>
    public string CertificateLabel { get; set; } = "valdaRia e-Tax signing";

    /// <summary>A PKCS#12 (.pfx/.p12) file with the certificate and its RSA private key; when empty,
    /// a self-signed certificate with a new RSA key is made once per process.</summary>
    public string? CertificatePath { get; set; }

    public string? CertificatePassword { get; set; }
}
