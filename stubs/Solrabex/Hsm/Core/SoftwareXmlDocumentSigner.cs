// Stand-in for the Solrabex HSM library (not served by any registry): signs XML with the software
// key as an enveloped XML signature (RSA-SHA256, SHA-256 digest, X.509 certificate in KeyInfo).
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Solrabex.Hsm.Core.Interfaces;

namespace Solrabex.Hsm.Core;

internal sealed class SoftwareXmlDocumentSigner : IXmlDocumentSigner
{
    private readonly SoftwareKeyStore keyStore;

    public SoftwareXmlDocumentSigner(SoftwareKeyStore keyStore)
    {
        this.keyStore = keyStore;
    }

    public Task<byte[]> SignAsync(byte[] input, int partitionNo, string certificateLabel)
    {
        ArgumentNullException.ThrowIfNull(input);
        if (partitionNo != keyStore.Settings.PartitionNo || certificateLabel != keyStore.Settings.CertificateLabel)
        {
            throw new InvalidOperationException($"No certificate labelled '{certificateLabel}' in partition {partitionNo}.");
        }

        var certificate = keyStore.Certificate;
        var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
        using (var inputStream = new MemoryStream(input))
        {
            document.Load(inputStream);
        }

        if (document.DocumentElement is null)
        {
            throw new ArgumentException("The XML document has no root element.", nameof(input));
        }

        var signedXml = new SignedXml(document) { SigningKey = certificate.GetRSAPrivateKey() };
        signedXml.SignedInfo!.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
        var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA256Url };
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signedXml.AddReference(reference);
        var keyInfo = new KeyInfo();
        keyInfo.AddClause(new KeyInfoX509Data(certificate));
        signedXml.KeyInfo = keyInfo;
        signedXml.ComputeSignature();
        document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));

        // Written back as UTF-8 (no BOM) with the input's own declaration, its encoding set to UTF-8.
        if (document.FirstChild is XmlDeclaration declaration)
        {
            if (!string.Equals(declaration.Encoding, "UTF-8", StringComparison.OrdinalIgnoreCase))
            {
                declaration.Encoding = "UTF-8";
            }
        }

        return Task.FromResult(new UTF8Encoding(false).GetBytes(document.OuterXml));
    }
}
