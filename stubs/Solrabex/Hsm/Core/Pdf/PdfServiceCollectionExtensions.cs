// Stand-in for the Solrabex HSM library (not served by any registry): registers the PDF signer and
// the PDF encrypter of the stand-in, as singletons.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Solrabex.Hsm.Core.Interfaces;

namespace Solrabex.Hsm.Core.Pdf;

public static class PdfServiceCollectionExtensions
{
    /// <summary>Registers the PDF signer (<see cref="ISecurePdfDocumentSigner"/>).</summary>
    public static IServiceCollection AddSecurePdfEncrypter(this IServiceCollection services, EncryptAlgorithm algorithm, PdfPermission permission)
    {
        services.TryAddSingleton<ISecurePdfDocumentSigner>(_ => new PlainSecurePdfDocumentSigner(algorithm, permission));
        return services;
    }

    /// <summary>Registers the PDF encrypter (<see cref="IPdfEncrypter"/>).</summary>
    public static IServiceCollection AddPdfEncrypter(this IServiceCollection services, EncryptAlgorithm algorithm, PdfPermission permission)
    {
        services.TryAddSingleton<IPdfEncrypter>(_ => new PlainPdfEncrypter(algorithm, permission));
        return services;
    }
}
