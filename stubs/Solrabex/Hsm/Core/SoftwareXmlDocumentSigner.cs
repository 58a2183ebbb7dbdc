// Stand-in for the Solrabex HSM library (not served by any registry): signs XML with the software
// key as an enveloped XML signature (RSA-SHA256, SHA-256 digest, X.509 certificate in KeyInfo,
// "ds:" prefix).
using System.Security.Cryptography;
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

        var rsa = certificate.GetRSAPrivateKey()!;
        var signedXml = new SignedXml(document) { SigningKey = rsa };
        signedXml.SignedInfo!.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
        signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
        var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA256Url };
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signedXml.AddReference(reference);
        var keyInfo = new KeyInfo();
        keyInfo.AddClause(new KeyInfoX509Data(certificate));
        signedXml.KeyInfo = keyInfo;
        signedXml.ComputeSignature();

        // Written with the "ds" prefix on one line, as e-Tax signatures are; the prefixed SignedInfo
        // is signed again (exclusive C14N makes its canonical form the same in or out of the document).
        var signature = (XmlElement)document.ImportNode(signedXml.GetXml(), true);
        signature.RemoveAttribute("xmlns");
        foreach (XmlElement element in signature.SelectNodes("descendant-or-self::*")!)
        {
            element.Prefix = "ds";
        }
        signature.SetAttribute("xmlns:ds", SignedXml.XmlDsigNamespaceUrl);
        var signedInfo = new XmlDocument { PreserveWhitespace = true };
        signedInfo.LoadXml(signature.FirstChild!.OuterXml);
        var canonicalizer = new XmlDsigExcC14NTransform();
        canonicalizer.LoadInput(signedInfo);
        using var canonical = (MemoryStream)canonicalizer.GetOutput(typeof(Stream));
        signature.ChildNodes[1]!.InnerText = Convert.ToBase64String(rsa.SignData(canonical.ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        document.DocumentElement.AppendChild(signature);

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
