// Stand-in for the Solrabex HSM library (not served by any registry): the one signing certificate
// of the software stand-in, loaded from HsmSettings.CertificatePath or made self-signed once.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Options;
using Solrabex.Hsm.Domain;

namespace Solrabex.Hsm.Core;

internal sealed class SoftwareKeyStore
{
    private readonly Lazy<X509Certificate2> certificate;

    public SoftwareKeyStore(IOptions<HsmSettings> options)
    {
        Settings = options.Value;
        certificate = new Lazy<X509Certificate2>(Load, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    public HsmSettings Settings { get; }

    public X509Certificate2 Certificate => certificate.Value;

    private X509Certificate2 Load()
    {
        if (!string.IsNullOrWhiteSpace(Settings.CertificatePath))
        {
            var loaded = X509CertificateLoader.LoadPkcs12FromFile(Settings.CertificatePath, Settings.CertificatePassword);
            if (loaded.GetRSAPrivateKey() is null)
            {
                throw new InvalidOperationException($"The certificate in {Settings.CertificatePath} has no RSA private key.");
            }

            return loaded;
        }

        using var rsa = RSA.Create(2048);
        var subject = new X500DistinguishedName($"CN={Settings.CertificateLabel}");
        var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
        var now = DateTimeOffset.UtcNow;
        return request.CreateSelfSigned(now.AddDays(-1), now.AddYears(2));
    }
}
