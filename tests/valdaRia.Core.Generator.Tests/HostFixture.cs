using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using valdaRia.Core.Generator.Configurations.DependencyInjection;
using valdaRia.Infrastructure.Core;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

/// <summary>
/// The host's services, built from the host's appsettings.json with its registrations, started
/// once (database, phrases, subscriptions) against the services scripts/services.sh runs.
/// </summary>
public class HostFixture : IAsyncLifetime
{
    public IServiceProvider Services { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        var configuration = new ConfigurationBuilder().AddJsonFile("appsettings.json").AddEnvironmentVariables().Build();
        var services = new ServiceCollection().AddLogging(logging => logging.AddProvider(HostLog.Provider));
        services.AddValdaRiaInfrastructure(configuration);
        services.ConfigureValdaRiaGeneratorSystem(configuration);
        Services = services.BuildServiceProvider();
        await Services.StartValdaRiaAsync();
    }

    public async Task DisposeAsync() => await ((ServiceProvider)Services).DisposeAsync();

    /// <summary>Polls <paramref name="condition"/> until it holds or ten seconds have passed.</summary>
    public static async Task<bool> EventuallyAsync(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100; i++)
        {
            if (await condition())
            {
                return true;
            }

            await Task.Delay(100);
        }

        return false;
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<HostFixture>
{
}
