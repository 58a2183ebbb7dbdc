// Stand-in for the Solrabex HSM library (not served by any registry): PDF signing with a key held by the HSM.
namespace Solrabex.Hsm.Core.Interfaces;

public interface ISecurePdfDocumentSigner
{
    bool IgnorePdfAEncryptionStandard { get; set; }

    void SetTimestampServer(string url);

    Task<byte[]> SignAsync(byte[] pdf, string customerCode, string password, int signatureAppearanceId);
}
