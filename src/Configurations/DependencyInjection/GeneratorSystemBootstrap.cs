using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace valdaRia.Core.Generator.Configurations.DependencyInjection
{
    /// <summary>
    /// Entry point for the host; it only forwards to GeneratorBootStrapper.AddGeneratorServices.
    /// </summary>
    public static class GeneratorSystemBootstrap
    {
        /// <summary>
        /// Extension method to configure valdaRia Generator service into DI.
        /// </summary>
        /// <param name="services">Service collection of the Web Host</param>
        /// <param name="configuration">Configuration of the Web Host</param>
        /// <returns>Updated service collection</returns> 
        public static IServiceCollection ConfigureValdaRiaGeneratorSystem(
            this IServiceCollection services,
            IConfiguration configuration)
        {
            // Inject generator components 
            GeneratorBootStrapper.AddGeneratorServices(services, configuration);

            // Returns the same collection so calls can be chained.
            return services;
        }
    }
}
