/*
 * Declares factories that create PDF and XML signers, each bound to the service endpoint passed
 * in.
 */
using valdaRia.Domain.Core.Models;
using Solrabex.Hsm.Core.Interfaces;

namespace valdaRia.Core.Generator.Services
{
    public interface IDocSignService
    {
        IPdfSigner CreatePdfSigner(string serviceEndpoint);
        IXmlSigner CreateXmlSigner(string serviceEndpoint);
    }
}
