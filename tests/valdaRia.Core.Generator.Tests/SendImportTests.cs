/*
 * Drives the generator's send and import paths end to end against the shared host: SendJson,
 * SendCsv, SendJsonFromModal, ImportData, the import events and the generate queue event. Each
 * test seeds fresh companies through ValidateImportTests.SeedAsync and builds deliveries from its
 * JSON document. Tests that need payment set the static CoinService.PaidForTests to true just
 * before the call and back to false right after. Outcomes are read from result objects, from
 * request logs in the database matched by eTaxNo or raw data, and from generator log lines
 * captured by HostLog. HostLog lines build up across the whole collection, so counts are taken as
 * before/after deltas or filtered by a fresh eTaxNo.
 */
using System.Collections.Concurrent;
using System.Text;
using EventBus.Abstractions;
using EventBus.Events;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Infrastructure.Core.Services;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class SendImportTests(HostFixture host)
{
    /// <summary>
    /// The error message the charge step reports when payment is refused; tests that run with
    /// PaidForTests false expect exactly this text.
    /// </summary>
    private const string Unpaid = "Insufficient transaction balance";

    /// <summary>A seeded company writing to its own output folder; returns its token, tax id, code and today's folder.</summary>
    private async Task<(string Token, string TaxId, string Code, string Today)> SeedAsync()
    {
        // Reuses the other class's seeding, so the company, profile, product and template token
        // have the same shape in both suites.
        var (token, taxId, code) = await new ValidateImportTests(host).SeedAsync();
        // The output folder sits under the temp directory and is named after the random company
        // code, so each seed gets its own folder.
        var output = Path.Combine(Path.GetTempPath(), code);
        using var scope = host.Services.CreateScope();
        // A bulk update that bypasses change tracking; the row already exists because the seeding
        // call saved it.
        await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().Companies.Where(c => c.CompanyCode == code)
            .ExecuteUpdateAsync(s => s.SetProperty(c => c.OutputPath, output));
        // The returned folder, output/Daily/yyyyMMdd for the current zoned day, is where the batch
        // tests look for their .done markers.
        return (token, taxId, code, Path.Combine(output, "Daily", ZonedDateTime.ZonedDateTimeHelper.Now.ToString("yyyyMMdd")));
    }

    /// <summary>One delivery of two documents (INV-1, INV-2) under the given eTaxNo; the second one's tax total left empty when asked.</summary>
    private static JObject Delivery(string token, string taxId, string eTaxNo, bool emptyTaxTotal = false)
    {
        // The seller tax id is the 13-digit company tax id plus a five-digit branch suffix, 18
        // characters in all: the shape ValidationHelperTests classifies as TXID.
        var delivery = ValidateImportTests.Document(token, taxId + "00000", "INV-1");
        ((JArray)delivery["Documents"]!).Add(ValidateImportTests.Document(token, taxId + "00000", "INV-2")["Documents"]![0]!);
        // Setting "7" keeps the template's own value, so only the empty case changes the document;
        // validation then reports it at Deliverys[0].Document[1].
        delivery["Documents"]![1]!["Header"]!["SpecifiedTradeSettlementHeaderMonetarySummation"]!["TaxTotalAmount"] = emptyTaxTotal ? "" : "7";
        // Tests that look up logs or generator lines by eTaxNo pass a fresh GUID here; the
        // SendJson and SendCsv tests pass an empty one.
        delivery["eTaxNo"] = eTaxNo;
        return delivery;
    }

    /// <summary>The request logs of the module for an eTaxNo, or whose raw data holds the key.</summary>
    private async Task<List<RequestLog>> LogsAsync(string action, string key)
    {
        using var scope = host.Services.CreateScope();
        // The RawData match lets the modal test find logs by document id, which it looks for
        // inside the stored payload.
        return await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().RequestLogs.Where(l => l.Action == action && (l.EtaxNo == key || l.RawData.Contains(key))).ToListAsync();
    }

    /// <summary>
    /// Wraps one delivery as a DataImportModel, with its eTaxNo as the input file name, by mapping
    /// through the model's JSON binding instead of setting properties.
    /// </summary>
    private static DataImportModel Model(JObject delivery) => new JObject { ["DeliveryModels"] = new JArray(delivery), ["InputFileName"] = delivery["eTaxNo"] }.ToObject<DataImportModel>()!;

    /// <summary>How many generator calls (for the eTaxNo, or all) were answered OK so far.</summary>
    private static int Generated(string eTaxNo = "") => HostLog.Lines.Count(l => l.StartsWith($"[Generate] API responded - eTaxNo: {eTaxNo}") && l.EndsWith("statusCode: OK"));

    /// <summary>
    /// Two companies with different template tokens, each delivery holding two documents. When
    /// paid, exactly two generator calls succeed: one per token group, not four per document.
    /// oneHeader flattens this into a Documents array in which every document carries its
    /// delivery's DeliveryInfo.
    /// </summary>
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public async Task SendJson_ChargesThenGeneratesOncePerTemplateTokenGroup(bool oneHeader, bool paid)
    {
        var (token, taxId, _, _) = await SeedAsync();
        var (other, otherTaxId, _, _) = await SeedAsync();
        var deliveries = new[] { Delivery(token, taxId, ""), Delivery(other, otherTaxId, "") };
        var json = oneHeader
            ? new JObject { ["Documents"] = new JArray(deliveries.Select(d => { var doc = (JObject)d["Documents"]![0]!; doc["DeliveryInfo"] = d["DeliveryInfo"]; return doc; })) }
            : new JObject { ["DeliveryModels"] = new JArray(deliveries) };

        // The snapshot is taken before the call because other tests' generator lines share the
        // same log.
        var before = Generated();
        CoinService.PaidForTests = paid;
        using var scope = host.Services.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<IETaxGoService>().SendJson(json, "SendJson", true);
        // Reset straight away so later tests see the unpaid default.
        CoinService.PaidForTests = false;

        Assert.True(result.IsSuccess == paid, result.ErrorMessage);
        Assert.Equal(paid ? null : Unpaid, result.ErrorMessage);
        Assert.Equal(paid ? 2 : 0, Generated() - before);
    }

    /// <summary>
    /// ConvertCsv writes the CSV for one two-document delivery; SendCsv on that text is expected to
    /// succeed and leave a plain .done file in today's folder of the seeded output path.
    /// </summary>
    [Fact]
    public async Task SendCsv_GeneratesAsABatch_AndLeavesTheDoneMarker()
    {
        var (token, taxId, _, today) = await SeedAsync();
        using var scope = host.Services.CreateScope();
        var csv = await scope.ServiceProvider.GetRequiredService<IConvertorService>().ConvertCsv(Model(Delivery(token, taxId, "")));

        CoinService.PaidForTests = true;
        var result = await scope.ServiceProvider.GetRequiredService<IETaxGoService>().SendCsv(Encoding.UTF8.GetString(csv));
        CoinService.PaidForTests = false;

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.True(File.Exists(Path.Combine(today, ".done")));
    }

    /// <summary>
    /// The first call runs unpaid and the second paid, each with its own document id so their
    /// ImportWeb logs can be told apart; only the paid id is expected to be logged, with an empty
    /// message.
    /// </summary>
    [Fact]
    public async Task SendJsonFromModal_QueuesImportWebOnlyOncePaid()
    {
        var (token, taxId, code, _) = await SeedAsync();
        var delivery = ValidateImportTests.Document(token, taxId + "00000", "");
        delivery["DeliveryInfo"]!["CompanyCode"] = code;
        var document = (JObject)delivery["Documents"]![0]!;
        document["DeliveryInfo"] = delivery["DeliveryInfo"];
        var json = new JObject { ["Documents"] = new JArray(document) };
        // Twenty characters: "M" followed by the first 19 hex digits of a GUID.
        var ids = new[] { $"M{Guid.NewGuid():N}"[..20], $"M{Guid.NewGuid():N}"[..20] };
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IETaxGoService>();

        // The same JSON object is reused, so the id is overwritten before each call.
        json["Documents"]![0]!["Header"]!["ExchangedDocument"]!["Id"] = ids[0];
        var unpaid = await service.SendJsonFromModal(json, default);
        json["Documents"]![0]!["Header"]!["ExchangedDocument"]!["Id"] = ids[1];
        CoinService.PaidForTests = true;
        var paid = await service.SendJsonFromModal(json, default);
        CoinService.PaidForTests = false;

        // The unpaid call still validates; only the payment fails.
        Assert.True(unpaid.Validate && !unpaid.IsPaid, unpaid.ErrorMessage);
        Assert.True(paid.IsPaid, paid.ErrorMessage);
        // Events are consumed in order, so once the paid one is logged (not charged again) an unpaid one would be too.
        Assert.True(await HostFixture.EventuallyAsync(async () => (await LogsAsync("ImportWeb", ids[1])).Count == 1));
        Assert.Equal("", (await LogsAsync("ImportWeb", ids[1]))[0].Message);
        Assert.Empty(await LogsAsync("ImportWeb", ids[0]));
    }

    /// <summary>
    /// Two requests of one document each; ImportData is expected to record one job task with
    /// CountFile 2 and queue one event per document, each later logged with the unpaid message.
    /// </summary>
    [Fact]
    public async Task ImportData_AddsTheJobTask_AndQueuesOneImportDataEventPerDocument()
    {
        var (token, taxId, _, _) = await SeedAsync();
        var requests = new[] { "INV-1", "INV-2" }.Select(id => new SendDataRequestModel { RawData = Model(ValidateImportTests.Document(token, taxId + "00000", id)) }).ToList();
        using var scope = host.Services.CreateScope();

        var result = await scope.ServiceProvider.GetRequiredService<IETaxGoService>().ImportData(requests);

        Assert.True(result.IsValidate, result.ErrorMessage);
        Assert.Equal(2, (await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().JobTasks.SingleAsync(j => j.EtaxNo == result.ETaxNo)).CountFile);
        // ImportData is not among the modules charged before they are queued, so SendJson charges it: unpaid.
        Assert.True(await HostFixture.EventuallyAsync(async () => (await LogsAsync("ImportData", result.ETaxNo)).Count(l => l.Message == Unpaid) == 2));
    }

    /// <summary>Each import event reaches SendJson under its module; batch modules leave the done marker.</summary>
    [Theory]
    [InlineData("ImportWebEvent", false, null)]
    [InlineData("ImportExcelEvent", false, null)]
    [InlineData("ImportD365Event", false, null)]
    [InlineData("ImportFlowAccountEvent", false, null)]
    [InlineData("ImportShopeeEvent", false, null)]
    [InlineData("ImportLazadaEvent", false, Unpaid)]
    [InlineData("ImportWebEvent", true, "Deliverys[0].Document[1].Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxTotalAmount is required.")]
    public async Task ImportEvent_GeneratesOnceForItsTemplateToken(string name, bool emptyTaxTotal, string? message)
    {
        // Every module row expects one request log with an empty message and one generator call.
        // The sixth row expects the unpaid message instead, and the emptyTaxTotal row expects the
        // required-field error; both of those expect no generator call.
        var (token, taxId, _, today) = await SeedAsync();
        var eTaxNo = Guid.NewGuid().ToString();
        // Resolves the event type by name from the assembly that holds ImportWebEvent, then builds
        // it with the import data as constructor argument.
        var type = typeof(ImportWebEvent).Assembly.GetType("valdaRia.Core.Generator.Events." + name)!;
        var data = new DataImportEventModel { Data = Model(Delivery(token, taxId, eTaxNo, emptyTaxTotal)) };

        // Handling happens after publishing returns, so the assertions below poll until the log
        // appears.
        await host.Services.GetRequiredService<IEventBus>().PublishAsync((IntegrationEvent)Activator.CreateInstance(type, data)!, waitForConfirm: true);

        // Strips the suffix: "ImportWebEvent" gives "ImportWeb", the Action the request log is
        // stored under.
        var module = name[..^"Event".Length];
        Assert.True(await HostFixture.EventuallyAsync(async () => (await LogsAsync(module, eTaxNo)).Count == 1));
        var log = (await LogsAsync(module, eTaxNo))[0];
        Assert.True(message == null ? log.Message == "" : log.Message.Contains(message), log.Message);
        Assert.Equal(message == null ? 1 : 0, Generated(eTaxNo));
        // Here the marker is named after the eTaxNo, unlike the SendCsv test's plain .done, and is
        // expected only for successful modules other than ImportWeb.
        Assert.Equal(message == null && module != "ImportWeb", File.Exists(Path.Combine(today, eTaxNo + ".done")));
    }

    [Fact]
    public async Task DocumentGenerateQueueEvent_GeneratesFromTheQueue()
    {
        var (token, taxId, _, _) = await SeedAsync();
        var eTaxNo = Guid.NewGuid().ToString();

        // The test checks only that generation happened and how it started, not payment or
        // validation.
        await host.Services.GetRequiredService<IEventBus>().PublishAsync(new DocumentGenerateQueueEvent(Model(Delivery(token, taxId, eTaxNo))), waitForConfirm: true);

        Assert.True(await HostFixture.EventuallyAsync(() => Task.FromResult(Generated(eTaxNo) == 1)));
        // The exact Starting line confirms the queue path ran non-batch with fromQueue set.
        Assert.Contains($"[Generate] Starting - eTaxNo: {eTaxNo}, isBatch: False, fromQueue: True", HostLog.Lines);
    }
}

/// <summary>Keeps the host's log lines, to see what reached the generator.</summary>
internal sealed class HostLog : ILoggerProvider, ILogger
{
    /// <summary>
    /// A single shared instance: CreateLogger returns it for every category, so all host loggers
    /// write into one static queue that lives for the whole process and is never cleared.
    /// </summary>
    public static readonly HostLog Provider = new();
    public static readonly ConcurrentQueue<string> Lines = new();
    public ILogger CreateLogger(string categoryName) => this;
    /// <summary>
    /// Scopes are not recorded.
    /// </summary>
    public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
    public bool IsEnabled(LogLevel logLevel) => true;
    /// <summary>
    /// Only the formatted message is kept; the level and event id are dropped, and the exception
    /// appears only if the formatter includes it.
    /// </summary>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) => Lines.Enqueue(formatter(state, exception));
    /// <summary>
    /// A no-op, so the static instance keeps collecting after a host disposes its providers.
    /// </summary>
    public void Dispose() { }
}
