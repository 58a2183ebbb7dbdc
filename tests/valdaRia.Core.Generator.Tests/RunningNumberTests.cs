/*
 * Checks how running numbers fill empty document ids from the setting of each delivery's company
 * profile. Numbers are handed out from Redis first; the stored EndNumber is updated later, and
 * numbering continues from the database when Redis cannot be reached. Each test seeds a fresh
 * company whose product, token and setting (prefix INV, four-digit suffix, starting at 1) use
 * GUID-based keys. Each test then builds DataImportModel documents and checks the ids the service
 * writes into them. Stored end numbers are written asynchronously, so tests poll them with
 * EventuallyAsync.
 */
using EventBus.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.Services;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class RunningNumberTests(HostFixture host)
{
    /// <summary>Seeds a product of a new company profile with an "INV" setting for 388; returns company, profile and token.</summary>
    private async Task<(string Company, string Profile, string Token)> SeedAsync()
    {
        // R plus 11 hex characters, 12 in all; the profile code adds "0001", and the
        // running-number setting is stored under the profile code, not the company code.
        var company = $"R{Guid.NewGuid():N}"[..12];
        var token = Guid.NewGuid().ToString();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        db.Products.Add(new Product { CompanyCode = company, ProductCode = "P1", TemplateNo = "1", CompanyProfileCode = company + "0001" });
        db.TemplateTokens.Add(new TemplateToken { Token = token, CompanyCode = company, ProductCode = "P1", TemplateNo = "1" });
        // With prefix INV, suffix size 4 and start 1, the first number issued is INV0001.
        db.RunningNumberSettings.Add(new RunningNumberSetting { CompanyCode = company + "0001", DocumentCode = "388", RunningType = (int)RunningType.Continuous, Prefix = "INV",
            SuffixSize = 4, StartNumber = 1, IsActive = true, DateCreated = ZonedDateTime.ZonedDateTimeHelper.Now });
        await db.SaveChangesAsync();
        return (company, company + "0001", token);
    }

    private static DataImportModel Model(string token, params string[] ids) => new()
    {
        DeliveryModels = [new DeliveryModel { DeliveryInfo = new DeliveryInfo { TemplateToken = token },
            Documents = [.. ids.Select(id => new Document { Header = new Header { ExchangedDocument = new HExchangedDocument { Id = id, TypeCode = "388" } } })] }]
    };

    /// <summary>
    /// Reads only the first delivery's ids.
    /// </summary>
    private static string[] Ids(DataImportModel model) => [.. model.DeliveryModels[0].Documents.Select(d => d.Header.ExchangedDocument.Id)];

    private async Task<int> EndNumberAsync(string profile)
    {
        using var scope = host.Services.CreateScope();
        // SingleAsync expects exactly one setting per profile code.
        return (await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().RunningNumberSettings.SingleAsync(s => s.CompanyCode == profile)).EndNumber;
    }

    [Fact]
    public async Task EnsureDocumentNumbers_NumbersFromRedis_ThenFromTheDatabaseWithoutReuse()
    {
        var (company, profile, token) = await SeedAsync();
        using (var scope = host.Services.CreateScope())
        {
            var service = scope.ServiceProvider.GetRequiredService<IRunningNumberGenerationService>();
            var first = Model(token, "", "MANUAL-1", "", "");
            await service.EnsureDocumentNumbersAsync(first, company);
            // Empty ids take the next numbers in order; MANUAL-1 does not fit the
            // INV-plus-four-digits form, so it neither takes a number nor moves the counter.
            Assert.Equal(["INV0001", "MANUAL-1", "INV0002", "INV0003"], Ids(first));

            var second = Model(token, "");
            await service.EnsureDocumentNumbersAsync(second, company);
            // The counter lasts across calls: a new model continues at 4.
            Assert.Equal(["INV0004"], Ids(second));
        }

        // Redis stopped: the database continues once the published numbers are stored.
        Assert.True(await HostFixture.EventuallyAsync(async () => await EndNumberAsync(profile) == 4));
        // With abortConnect=false the multiplexer is returned even though it cannot connect, and
        // connectTimeout keeps each attempt short.
        using var dead = await ConnectionMultiplexer.ConnectAsync("127.0.0.1:1,abortConnect=false,connectTimeout=100");
        using (var scope = host.Services.CreateScope())
        {
            // ActivatorUtilities takes the unreachable multiplexer as an explicit constructor
            // argument and resolves the remaining ones from the scope.
            var fallback = ActivatorUtilities.CreateInstance<RunningNumberGenerationService>(scope.ServiceProvider, dead);
            var third = Model(token, "", "");
            await fallback.EnsureDocumentNumbersAsync(third, company);
            // Numbering continues from the stored 4 with INV0005, so no number already given out
            // through Redis is reused.
            Assert.Equal(["INV0005", "INV0006"], Ids(third));
        }
    }

    [Fact]
    public async Task EnsureDocumentNumbers_AManualIdInTheSettingsFormatAdvancesTheCounter()
    {
        var (company, _, token) = await SeedAsync();
        using var scope = host.Services.CreateScope();
        var model = Model(token, "", "INV0010", "");
        await scope.ServiceProvider.GetRequiredService<IRunningNumberGenerationService>().EnsureDocumentNumbersAsync(model, company);

        // INV0010 fits the setting's format, so the counter jumps to 10 and the following empty id
        // gets INV0011; the empty id before it still gets INV0001.
        Assert.Equal(["INV0001", "INV0010", "INV0011"], Ids(model));
    }

    [Fact]
    public async Task EnsureDocumentNumbers_AManualIdWithoutACachedCounterAdvancesTheDatabase()
    {
        var (company, profile, token) = await SeedAsync();
        using var scope = host.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IRunningNumberGenerationService>().EnsureDocumentNumbersAsync(Model(token, "INV0010"), company);

        // With no counter cached yet for this profile, the manual INV0010 alone is expected to
        // bring the stored EndNumber to 10.
        Assert.True(await HostFixture.EventuallyAsync(async () => await EndNumberAsync(profile) == 10));
    }

    [Fact]
    public async Task EnsureDocumentNumbers_EachDeliveryTakesTheSettingsOfItsOwnProfile()
    {
        var (company, _, token) = await SeedAsync();
        var other = Guid.NewGuid().ToString();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // A second product of the same company points at profile 0002, whose setting uses prefix
        // RCP.
        db.Products.Add(new Product { CompanyCode = company, ProductCode = "P2", TemplateNo = "1", CompanyProfileCode = company + "0002" });
        db.TemplateTokens.Add(new TemplateToken { Token = other, CompanyCode = company, ProductCode = "P2", TemplateNo = "1" });
        db.RunningNumberSettings.Add(new RunningNumberSetting { CompanyCode = company + "0002", DocumentCode = "388", RunningType = (int)RunningType.Continuous, Prefix = "RCP",
            SuffixSize = 4, StartNumber = 1, IsActive = true, DateCreated = ZonedDateTime.ZonedDateTimeHelper.Now });
        await db.SaveChangesAsync();
        var model = Model(token, "", "INV0010");
        model.DeliveryModels.Add(Model(other, "", "RCP0020", "").DeliveryModels[0]);

        await scope.ServiceProvider.GetRequiredService<IRunningNumberGenerationService>().EnsureDocumentNumbersAsync(model, company);

        // Each delivery counts under its own profile: INV0010 moves only the INV counter, and
        // RCP0020 moves only the RCP counter, so the empty id after it gets RCP0021.
        Assert.Equal(["INV0001", "INV0010", "RCP0001", "RCP0020", "RCP0021"], model.DeliveryModels.SelectMany(d => d.Documents).Select(d => d.Header.ExchangedDocument.Id));
    }

    [Fact]
    public async Task PersistEvent_MovesTheStoredEndNumberToTheNumberIssued()
    {
        var (_, profile, _) = await SeedAsync();
        // An event carrying 41 is expected to leave the stored EndNumber at 42; the value is
        // polled because it is written asynchronously.
        await host.Services.GetRequiredService<IEventBus>().PublishAsync(new RunningNumberPersistEvent(profile, "388", 41), waitForConfirm: true);

        Assert.True(await HostFixture.EventuallyAsync(async () => await EndNumberAsync(profile) == 42));
    }
}
