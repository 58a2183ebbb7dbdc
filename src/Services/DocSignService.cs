/*
 * Produces signers for PDF and XML documents. Each signer wraps a signer object injected into
 * DocSignService, so every signer created here shares those same underlying instances and their
 * settings. XML signing first looks up the customer's certificate info, then passes its partition
 * number and label to the XML signer. PDF signing passes the customer code and password straight
 * through.
 */
using Solrabex.Hsm.Core.Interfaces;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Services;
public class DocSignService : IDocSignService
{
    private readonly IHsmService hsmService;
    private readonly IXmlDocumentSigner xmlDocumentSigner;
    private readonly ISecurePdfDocumentSigner pdfDocumentSigner;
    public DocSignService(IHsmService hsmService, IXmlDocumentSigner xmlDocumentSigner, ISecurePdfDocumentSigner pdfDocumentSigner)
    {
        this.hsmService = hsmService;
        this.xmlDocumentSigner = xmlDocumentSigner;
        this.pdfDocumentSigner = pdfDocumentSigner;
    }
    public IPdfSigner CreatePdfSigner(string serviceEndpoint)
    {
        return new ETaxPdfSigner(pdfDocumentSigner);
    }

    public IXmlSigner CreateXmlSigner(string serviceEndpoint)
    {
        return new ETaxXmlSigner(xmlDocumentSigner, hsmService);
    }
}
public class ETaxPdfSigner : IPdfSigner
{
    private readonly ISecurePdfDocumentSigner pdfDocumentSigner;

    public ETaxPdfSigner(ISecurePdfDocumentSigner pdfDocumentSigner)
    {
        this.pdfDocumentSigner = pdfDocumentSigner;
        // The flag is set on the shared injected signer, so it stays on for every PDF signed
        // through that instance.
        this.pdfDocumentSigner.IgnorePdfAEncryptionStandard = true;
    }

    public void SetTimestampServer(string url)
    {
        // This also changes the shared instance, so later signing through it uses this server.
        pdfDocumentSigner.SetTimestampServer(url);
    }

    public Task<byte[]> SignAsync(byte[] bytes, string customerCode, string password, int signatureAppearanceId)
    {
        return pdfDocumentSigner.SignAsync(bytes, customerCode, password, signatureAppearanceId);
    }
}

public class ETaxXmlSigner : IXmlSigner
{
    private readonly IXmlDocumentSigner xmlDocumentSigner;
    private readonly IHsmService hsmService;

    public ETaxXmlSigner(IXmlDocumentSigner xmlDocumentSigner, IHsmService hsmService)
    {
        this.xmlDocumentSigner = xmlDocumentSigner;
        this.hsmService = hsmService;
    }

    public async Task<byte[]> SignAsync(string customerCode, byte[] inputBinary)
    {
        var certificateInfo = await hsmService.FindCertificateInfoByCustomerCode(customerCode);
        // The partition number and label from the lookup select which certificate signs the input.
        return await xmlDocumentSigner.SignAsync(inputBinary, certificateInfo.PartitionNo, certificateInfo.CertificateLabel);
    }
}
