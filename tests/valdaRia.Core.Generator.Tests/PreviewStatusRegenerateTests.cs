/*
 * Drives IETaxGoService, IGeneratorService and IPdfmeService end to end on the shared host,
 * checking their results, stored rows and the host log. Deliveries are built as JSON from
 * ValidateImportTests' seeding and are then either sent as JSON or deserialized into
 * DataImportModel. Two pieces of shared state are switched around a call and switched back: the
 * static CoinService.PaidForTests flag and the CompanyCode of the ISystemUser taken from the root
 * provider. Work done in the background is checked by counting matching HostLog lines before and
 * after, polling with EventuallyAsync where the effect is not immediate.
 */
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Infrastructure.Core.Identity;
using valdaRia.Infrastructure.Core.Services;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

/// <summary>Preview, status, replay and regeneration calls of IETaxGoService, and the generator/PDFME routes they reach.</summary>
[Collection("host")]
public class PreviewStatusRegenerateTests(HostFixture host)
{
    private const string Unknown = "00000000-0000-0000-0000-000000000000";

    /// <summary>One delivery of a seeded company holding the given documents.</summary>
    private async Task<(JObject Delivery, string Token, string Code)> DeliveryAsync(params string[] ids)
    {
        // Each call seeds a new company and builds a delivery for the first id. Further ids are
        // added by lifting the single document out of another built delivery, so all documents
        // share the token and the seller tax id.
        var (token, taxId, code) = await new ValidateImportTests(host).SeedAsync();
        var delivery = ValidateImportTests.Document(token, taxId + "00000", ids[0]);
        foreach (var id in ids.Skip(1))
        {
            ((JArray)delivery["Documents"]!).Add(ValidateImportTests.Document(token, taxId + "00000", id)["Documents"]![0]!);
        }

        return (delivery, token, code);
    }

    /// <summary>
    /// Wraps the delivery in a DeliveryModels array and lets Newtonsoft map it onto
    /// DataImportModel.
    /// </summary>
    private static DataImportModel Model(JObject delivery) => new JObject { ["DeliveryModels"] = new JArray(delivery) }.ToObject<DataImportModel>()!;

    /// <summary>
    /// Counts logged outgoing POSTs whose line ends with the path. HostLog spans the whole
    /// collection, so tests compare a count taken before a call with one taken after it rather than
    /// expect an absolute number.
    /// </summary>
    private static int Posted(string path) => HostLog.Lines.Count(l => l.StartsWith("Sending HTTP request POST") && l.EndsWith(path));

    /// <summary>Sends two documents as a paid batch through the send job; returns the eTaxNo and its request log.</summary>
    private async Task<(string ETaxNo, RequestLog Log)> SendTwoAsync(IServiceScope scope)
    {
        var (delivery, _, _) = await DeliveryAsync("INV-1", "INV-2");
        // The flag is static and so reaches every test on the host; resetting it in finally keeps
        // a failed send from leaving later tests in the paid state.
        CoinService.PaidForTests = true;
        try
        {
            var result = await scope.ServiceProvider.GetRequiredService<IETaxGoService>().SendJson(new JObject { ["DeliveryModels"] = new JArray(delivery) }, "SendJson", true);
            Assert.True(result.IsSuccess, result.ErrorMessage);
            // The send's BatchId is the eTaxNo, and SingleAsync requires exactly one request log
            // row for it.
            return (result.BatchId, await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().RequestLogs.AsNoTracking().SingleAsync(l => l.EtaxNo == result.BatchId));
        }
        finally
        {
            CoinService.PaidForTests = false;
        }
    }

    /// <summary>
    /// Three cases: a DeliveryModels body, a body of bare Documents, and a DeliveryModels body with
    /// a custom template stored for the company. The last is expected to render through PDFME, and
    /// its title gives the template's length, 14 characters for {"schemas":[]}.
    /// </summary>
    [Theory]
    [InlineData(false, false, "Preview")]
    [InlineData(true, false, "Preview")]
    [InlineData(false, true, "PDFME preview, template of 14 characters")]
    public async Task SendJsonPreview_RendersTheDocument_ThroughPdfmeForACustomTemplate(bool oneHeader, bool customTemplate, string title)
    {
        var (delivery, token, code) = await DeliveryAsync("INV-1");
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // The preview finds the token by product code alone: this company's product gets a code of its own.
        await db.Products.Where(p => p.CompanyCode == code).ExecuteUpdateAsync(s => s.SetProperty(p => p.ProductCode, code));
        // The token row is moved to the same code, so the token the preview returns still matches
        // the seeded one.
        await db.TemplateTokens.Where(t => t.CompanyCode == code).ExecuteUpdateAsync(s => s.SetProperty(t => t.ProductCode, code));
        if (customTemplate)
        {
            var id = Random.Shared.Next(2, int.MaxValue);
            // SingleAsync expects the seeding to have made exactly one profile coded as the
            // company code plus "0001"; its id links the template setting.
            var profile = await db.CompanyProfiles.SingleAsync(p => p.CompanyCode == code + "0001");
            db.PdfTemplates.Add(new PdfTemplate { PdfTemplateId = id, CompanyCode = code, TemplateName = "Custom", IsActive = true });
            db.PdfTemplateContents.Add(new PdfTemplateContent { PdfTemplateId = id, LanguageCode = "th", IsActive = true, RawContent = """{"schemas":[]}""" });
            // The setting ties the template to this company, this profile and document code 388,
            // the same code the document's name carries below.
            db.PdfTemplateSettings.Add(new PdfTemplateSetting { TemplateId = id, CompanyCode = code, CompanyProfileId = profile.CompanyProfileId, DocumentCode = "388", DateCreated = ZonedDateTime.ZonedDateTimeHelper.Now });
            await db.SaveChangesAsync();
        }

        // DeliveryInfo is replaced by one holding only the profile's company code, the code the
        // template setting was stored under.
        delivery["DeliveryInfo"] = new JObject { ["CompanyCode"] = code + "0001" };
        delivery["Documents"]![0]!["Header"]!["ExchangedDocument"]!["Name"] = "document_type_388";
        var document = (JObject)delivery["Documents"]![0]!;
        // In the bare Documents form no delivery surrounds the document, so the document carries
        // the DeliveryInfo itself.
        document["DeliveryInfo"] = delivery["DeliveryInfo"];
        var json = oneHeader ? new JObject { ["Documents"] = new JArray(document) } : new JObject { ["DeliveryModels"] = new JArray(delivery) };
        // ISystemUser comes from the root provider and is shared by every scope, so the signed-in
        // company is switched for this call and put back in finally.
        var user = (SystemUser)host.Services.GetRequiredService<ISystemUser>();
        var signedIn = user.CompanyCode;
        user.CompanyCode = code;
        try
        {
            var result = await scope.ServiceProvider.GetRequiredService<IETaxGoService>().SendJsonPreview(json);

            Assert.True(result.IsSuccess, result.ErrorMessage);
            Assert.Equal(token, result.TemplateToken);
            // The rendered PDF's text holds the title line followed by a line with type, id and
            // parties, found here by reading the bytes as ASCII.
            Assert.Contains($"({title})'\n(388 INV-1: Seller to Buyer)", Encoding.ASCII.GetString(result.Pdf));
        }
        finally
        {
            user.CompanyCode = signedIn;
        }
    }

    [Fact]
    public async Task Batch_ReportsTheStatusOfTheImportedJobTask()
    {
        var (delivery, _, _) = await DeliveryAsync("INV-1");
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IETaxGoService>();
        // Only the import runs; nothing validates the job before Batch is asked about it.
        var import = await service.ImportData([new SendDataRequestModel { RawData = Model(delivery) }]);

        var result = await service.Batch(import.ETaxNo);

        // A job task that has only been imported is expected to report no success, with the
        // waiting-for-schema-validation reason.
        Assert.Equal((false, "Waiting for validate schema Json"), (result.IsSuccess, result.Reason));
    }

    [Fact]
    public async Task CheckStatus_ReportsTheStoredDocumentStatus()
    {
        var eTaxNo = Guid.NewGuid().ToString();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // A completed detail row for a fresh eTaxNo; the empty strings and dates only fill the
        // row's other columns.
        db.JobTaskDetails.Add(new JobTaskDetail { EtaxNo = eTaxNo, DocumentNo = "INV-1", CompanyCode = "C001", ProductCode = "P1", DocumentType = "388", StatusId = (int)JobStatus.Completed,
            BuyerName = "", TaxIdSchemeId = "", Xmlpath = "", DiscountName = "", DateDocument = DateTime.Now, DateCreated = DateTime.Now });
        await db.SaveChangesAsync();

        var result = await scope.ServiceProvider.GetRequiredService<IETaxGoService>().CheckStatus(eTaxNo, "INV-1");

        Assert.Equal((true, "Batch completed"), (result.IsSuccess, result.Reason));
    }

    /// <summary>
    /// B-1 is not a GUID, and both calls reject it as invalid; Unknown has GUID form, so the calls
    /// go on to report a missing batch, or a missing eTaxNo or document.
    /// </summary>
    [Theory]
    [InlineData(true, Unknown, "Could not find batch")]
    [InlineData(true, "B-1", "Invalid batch id")]
    [InlineData(false, Unknown, "Could not find eTaxNo or Document")]
    [InlineData(false, "B-1", "Invalid batch id")]
    public async Task BatchAndCheckStatus_AnswerUnknownAndMalformedIds(bool batch, string id, string reason)
    {
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IETaxGoService>();

        var result = batch ? await service.Batch(id) : await service.CheckStatus(id, "INV-1");

        Assert.Equal((false, reason), (result.IsSuccess, result.Reason));
    }

    [Fact]
    public async Task RerunRequestAsync_ReplaysTheLoggedBatchSend()
    {
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IETaxGoService>();
        var (eTaxNo, log) = await SendTwoAsync(scope);
        // Counts the generator responses already logged for this eTaxNo, so the replay must add
        // exactly one more.
        var generated = HostLog.Lines.Count(l => l.StartsWith($"[Generate] API responded - eTaxNo: {eTaxNo}"));

        // The replay sends again, so it needs the paid flag just as the original send did.
        CoinService.PaidForTests = true;
        var result = await service.RerunRequestAsync(log.Id);
        CoinService.PaidForTests = false;

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(eTaxNo, result.BatchId);
        Assert.Equal(generated + 1, HostLog.Lines.Count(l => l.StartsWith($"[Generate] API responded - eTaxNo: {eTaxNo}")));
        // A log id that names no row gives null rather than a failed result.
        Assert.Null(await service.RerunRequestAsync(-1));
    }

    [Fact]
    public async Task DownloadRequestRawDataAsync_ReturnsTheLoggedJson()
    {
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IETaxGoService>();
        var (eTaxNo, log) = await SendTwoAsync(scope);

        var raw = JObject.Parse(await service.DownloadRequestRawDataAsync(log.Id));

        // Reads the eTaxNo and the second document's Id back from the logged JSON, which shows the
        // log keeps the whole request together with the eTaxNo the send returned.
        Assert.Equal([eTaxNo, "INV-2"], new[] { "DeliveryModels[0].eTaxNo", "DeliveryModels[0].Documents[1].Header.ExchangedDocument.Id" }.Select(p => (string?)raw.SelectToken(p)));
        // A missing log id again gives null, as it does for the replay.
        Assert.Null(await service.DownloadRequestRawDataAsync(-1));
    }

    /// <summary>The signed-in company's stored document is regenerated in the background.</summary>
    [Fact]
    public async Task ReGenerateDocument_ReachesTheRegenerateRoute_ForTheStoredDocument()
    {
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IETaxGoService>();
        var (eTaxNo, _) = await SendTwoAsync(scope);
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // A job task for the signed-in company, with two files to match the two documents sent,
        // gives ReGenerateDocument a stored document to find.
        db.JobTasks.Add(new JobTask { EtaxNo = eTaxNo, CompanyCode = host.Services.GetRequiredService<ISystemUser>().CompanyCode, CountFile = 2, DateCreated = DateTime.Now });
        await db.SaveChangesAsync();
        var before = Posted("/api/Generator/re-generate");

        var result = await service.ReGenerateDocument(new ReGenerateDocumentDto());

        Assert.NotNull(result);
        // The route is posted in the background, so the log is polled until a POST to it appears
        // after the count taken before the call.
        Assert.True(await HostFixture.EventuallyAsync(() => Task.FromResult(Posted("/api/Generator/re-generate") > before)));
    }

    [Fact]
    public async Task GeneratorService_GeneratePreview_ThrowsOnARefusedDocument()
    {
        // A delivery whose single document has an empty Id.
        var (refused, _, _) = await DeliveryAsync("");
        using var scope = host.Services.CreateScope();

        // The generator is expected to let the HttpRequestException through, unlike PdfmeService
        // below, which reports the failure in its result.
        await Assert.ThrowsAsync<HttpRequestException>(() => scope.ServiceProvider.GetRequiredService<IGeneratorService>().GeneratePreview(Model(refused)));
    }

    [Fact]
    public async Task PdfmeService_GeneratePreview_RendersTheDocuments_OrReportsTheFailure()
    {
        var (delivery, _, _) = await DeliveryAsync("INV-1", "INV-2");
        var (refused, _, _) = await DeliveryAsync("");
        using var scope = host.Services.CreateScope();
        var pdfme = scope.ServiceProvider.GetRequiredService<IPdfmeService>();

        // The template "{}" is two characters long, the length the title in the output states; the
        // refused delivery goes through the same call.
        var result = await pdfme.GeneratePreview(Model(delivery), "{}");
        var failed = await pdfme.GeneratePreview(Model(refused), "{}");

        // Both documents land in one PDF, in order, each followed by its item line.
        Assert.Contains("(PDFME template of 2 characters)'\n(388 INV-1: Seller to Buyer)'\n(  Item)'\n(388 INV-2", Encoding.ASCII.GetString(result.Pdf));
        Assert.Null(failed.Pdf);
        // A failed render returns no PDF and an error message that starts with the pdfme prefix,
        // instead of throwing.
        Assert.StartsWith("pdfme PDF generation failed: ", failed.ErrorMessage);
    }
}
