// Stand-in for the Solrabex HSM library (not served by any registry): the HSM's PDF signer. The
// stand-in neither signs nor encrypts: SignAsync hands the PDF back unchanged.
using Solrabex.Hsm.Core.Interfaces;

namespace Solrabex.Hsm.Core.Pdf;

internal sealed class PlainSecurePdfDocumentSigner : ISecurePdfDocumentSigner
{
    public PlainSecurePdfDocumentSigner(EncryptAlgorithm algorithm, PdfPermission permission)
    {
        Algorithm = algorithm;
        Permission = permission;
    }

    public EncryptAlgorithm Algorithm { get; }

    public PdfPermission Permission { get; }

    public string? TimestampServer { get; private set; }

    public bool IgnorePdfAEncryptionStandard { get; set; }

    public void SetTimestampServer(string url)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out _))
        {
            throw new ArgumentException($"'{url}' is not an absolute URL.", nameof(url));
        }

        TimestampServer = url;
    }

    public Task<byte[]> SignAsync(byte[] pdf, string customerCode, string password, int signatureAppearanceId)
    {
        ArgumentNullException.ThrowIfNull(pdf);
        return Task.FromResult(pdf);
    }
}
