// Stand-in for the Solrabex HSM library (not served by any registry): XML signing with a key held by the HSM.
namespace Solrabex.Hsm.Core.Interfaces;

public interface IXmlDocumentSigner
{
    /// <summary>Returns the XML document with an enveloped XML signature appended to its root.</summary>
    Task<byte[]> SignAsync(byte[] input, int partitionNo, string certificateLabel);
}
