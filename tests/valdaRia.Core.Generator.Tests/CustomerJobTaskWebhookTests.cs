/*
 * Drives customer, job-task and webhook-initialisation handling against the host database. Events
 * are published on the bus with publisher confirms, and their effects are polled through fresh
 * scopes until the expected rows appear. Where a handler or service is called directly, its result
 * is read back once. All reads use AsNoTracking so each poll sees the stored state.
 */
using EventBus.Abstractions;
using EventBus.Events;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;
using ZonedDateTime;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class CustomerJobTaskWebhookTests(HostFixture host)
{
    private async Task<T> Db<T>(Func<ValdaRiaDbContext, Task<T>> query)
    {
        using var scope = host.Services.CreateScope();
        return await query(scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>());
    }

    /// <summary>
    /// Waiting for the broker's confirm only means the event was accepted. Handling is
    /// asynchronous, hence the polling with Eventually.
    /// </summary>
    private Task Publish(IntegrationEvent @event) => host.Services.GetRequiredService<IEventBus>().PublishAsync(@event, waitForConfirm: true);

    /// <summary>
    /// Runs the query in a new scope on each attempt, so no stale tracked entity hides a later
    /// update.
    /// </summary>
    private Task<bool> Eventually<T>(Func<ValdaRiaDbContext, Task<T>> query, Func<T, bool> holds) =>
        HostFixture.EventuallyAsync(async () => holds(await Db(query)));

    [Fact]
    public async Task AddOrUpdateCustomerEvent_InsertsThenUpdates_AndIgnoresAnIncompleteCustomer()
    {
        // A random 13-character tax id identifies this test's customer among all stored rows.
        var taxId = Guid.NewGuid().ToString("N")[..13];
        Customer Customer(string name) => new()
        {
            CompanyCode = "C001", TaxId = taxId, TaxIdSchemeId = "TXID", CustomerName = name, EmailAddress = "a@b.th", Address1 = "1 Road",
            SubDistrictCode = "100101", DistrictCode = "1001", ProvinceCode = "10", PostCode = "10200", CountryCode = "TH"
        };
        Func<ValdaRiaDbContext, Task<Customer?>> stored = db => db.Customers.AsNoTracking().SingleOrDefaultAsync(c => c.TaxId == taxId);

        // The second publish, with the same tax id, must update the row's name rather than add a
        // row. SingleOrDefault in the query would throw on two rows.
        await Publish(new AddOrUpdateCustomerEvent { Customer = Customer("First") });
        Assert.True(await Eventually(stored, c => c?.CustomerName == "First"));
        await Publish(new AddOrUpdateCustomerEvent { Customer = Customer("Second") });
        Assert.True(await Eventually(stored, c => c?.CustomerName == "Second"));

        var incomplete = Customer("Third");
        // A whitespace-only post code makes the customer incomplete.
        incomplete.PostCode = " ";
        // The handler is called directly and awaited, so once it returns the row can be read
        // without polling. It must still hold "Second".
        await host.Services.GetRequiredService<IIntegrationEventHandler<AddOrUpdateCustomerEvent>>().Handle(new AddOrUpdateCustomerEvent { Customer = incomplete });
        Assert.Equal("Second", (await Db(stored))?.CustomerName);
    }

    [Fact]
    public async Task JobTaskEvents_MoveStatusCountsDetailStatusAndReportDate()
    {
        var eTaxNo = Guid.NewGuid().ToString();
        await Db(db =>
        {
            // CountFile 2 is the number of files in the job; the detail row's empty strings fill
            // its other fields.
            db.JobTasks.Add(new JobTask { EtaxNo = eTaxNo, CompanyCode = "C001", CountFile = 2, JobStatus = JobStatus.WaitingJsonSchemaValidation });
            db.JobTaskDetails.Add(new JobTaskDetail { EtaxNo = eTaxNo, DocumentNo = "INV1", CompanyCode = "C001", ProductCode = "P1", DocumentType = "388", StatusId = (int)JobStatus.WaitingJsonSchemaValidation,
                BuyerName = "", TaxIdSchemeId = "", Xmlpath = "", DiscountName = "", DateDocument = ZonedDateTimeHelper.Now, DateCreated = ZonedDateTimeHelper.Now });
            return db.SaveChangesAsync();
        });

        await Publish(new UpdateJobTaskStatusEvent(eTaxNo, (int)JobStatus.ErrorXmlValidation, "bad xml"));
        // Three stat events, success, failure, success, are expected to give CountSuccess 2 and
        // CountFail 1.
        await Publish(new UpdateJobTaskStatEvent(eTaxNo, true));
        await Publish(new UpdateJobTaskStatEvent(eTaxNo, false));
        await Publish(new UpdateJobTaskStatEvent(eTaxNo, true));
        await Publish(new UpdateJobTaskDetailStatusEvent(eTaxNo, "INV1", (int)JobStatus.WaitingPdfGeneration, ZonedDateTimeHelper.Now, null));
        // The report-date event must set DateReport on the job task, checked below as non-null.
        await Publish(new UpdateReportDateDocumentEvent("C001", eTaxNo));

        Assert.True(await Eventually(db => db.JobTasks.AsNoTracking().SingleAsync(j => j.EtaxNo == eTaxNo), j =>
            j.JobStatus == JobStatus.ErrorXmlValidation && j.ErrorMessage == "bad xml" && j.CountSuccess == 2 && j.CountFail == 1 && j.DateReport != null));
        Assert.True(await Eventually(db => db.JobTaskDetails.AsNoTracking().SingleAsync(d => d.EtaxNo == eTaxNo), d => d.StatusId == (int)JobStatus.WaitingPdfGeneration));
    }

    [Fact]
    public async Task InitializeWebhookActivities_WritesOneInitRowPerActiveSetting_ForTheFirstDocument()
    {
        // Only the first delivery's eTaxNo is queried. The second delivery is there to show rows
        // are written for the first document alone.
        var first = Guid.NewGuid().ToString();
        // Each setting has one active detail, whose webhook module flag is webhookModuleActive,
        // and one inactive detail pointing at /off. No /off row may appear.
        IntegrationSettingViewModel Setting(string url, bool webhookModuleActive) => new()
        {
            IntegrationDetailSettings =
            [
                new() { IsActive = true, JsonPlatformSetting = $"{{\"WebHookUrl\":\"{url}\",\"Events\":[\"document.completed\"]}}",
                    IntegrationModuleDetailSettings = [new() { ModuleId = int.Parse(Modules.Webhook), IsActive = webhookModuleActive }] },
                new() { IsActive = false, JsonPlatformSetting = $"{{\"WebHookUrl\":\"{url}/off\",\"Events\":[\"x\"]}}" }
            ]
        };
        var data = new DataImportModel { DeliveryModels = [new() { eTaxNo = first }, new() { eTaxNo = Guid.NewGuid().ToString() }] };

        using (var scope = host.Services.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IWebhookActivityInitializationService>()
                .InitializeWebhookActivitiesAsync([Setting("http://a.test/hook", true), Setting("http://b.test/hook", false)], data);
        }

        var rows = await Db(db => db.WebHookActivities.AsNoTracking().Where(w => w.EtaxNo == first).OrderBy(w => w.WebhookUrl).ToListAsync());
        // One row per setting, sorted by URL so a.test comes before b.test. The row's IsActive
        // follows the webhook module flag: true for a, false for b.
        Assert.Equal(["http://a.test/hook", "http://b.test/hook"], rows.Select(r => r.WebhookUrl));
        Assert.Equal([true, false], rows.Select(r => r.IsActive));
        // Init rows carry the event type "document.init", the detail's Events array as JSON text,
        // and an empty document number.
        Assert.All(rows, r => Assert.Equal(("document.init", "[\"document.completed\"]", ""), (r.EventType, r.EventsJson, r.DocumentNo)));
    }
}
