/*
 * Checks two things the host sets up at start: localization phrases are available, and a
 * RunningNumberSettingsChangedEvent published on the bus is handled into a Redis hash. A random
 * company name keeps the hash key unique to this run.
 */
using EventBus.Abstractions;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class StartTests(HostFixture host)
{
    [Fact]
    public async Task Start_LoadsPhrases_AndAPublishedEventReachesItsHandler()
    {
        Assert.NotNull(host.Services.GetRequiredService<ILocalizationService>().GetLocalization());

        var company = $"T{Guid.NewGuid():N}";
        var item = new RunningNumberSettingsChangedEvent.Item { DocumentCode = "388", Prefix = "INV", RunningType = (int)RunningType.Continuous, StartNumber = 1, EndNumber = 7, SuffixSize = 0 };
        await host.Services.GetRequiredService<IEventBus>().PublishAsync(new RunningNumberSettingsChangedEvent(company, [item]), waitForConfirm: true);

        var redis = host.Services.GetRequiredService<IConnectionMultiplexer>().GetDatabase();
        // Polls until the handler has written the item's EndNumber 7 into the hash keyed by
        // company, document code and a trailing 1.
        Assert.True(await HostFixture.EventuallyAsync(async () => await redis.HashGetAsync($"valdaria:rn:{company}:388:1", "endNumber") == "7"));
        // A suffix size of 0 pads to 4, as the database does.
        Assert.Equal("4", (string?)await redis.HashGetAsync($"valdaria:rn:{company}:388:1", "suffixSize"));
    }
}
