// Stand-in for the Solrabex HSM library (not served by any registry): registers the software
// stand-in for the HSM (certificate look-up and XML signing), as singletons.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Solrabex.Hsm.Core.Interfaces;
using Solrabex.Hsm.Domain;

namespace Solrabex.Hsm.Core;

public static class HsmServiceCollectionExtensions
{
    /// <summary>Binds <see cref="HsmSettings"/> from <paramref name="section"/>.</summary>
    public static IServiceCollection AddHsmCore(this IServiceCollection services, IConfigurationSection section)
    {
        services.Configure<HsmSettings>(section);
        services.TryAddSingleton<SoftwareKeyStore>();
        services.TryAddSingleton<IHsmService, SoftwareHsmService>();
        services.TryAddSingleton<IXmlDocumentSigner, SoftwareXmlDocumentSigner>();
        return services;
    }
}
