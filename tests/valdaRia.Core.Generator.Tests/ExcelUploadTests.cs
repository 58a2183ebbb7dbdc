/*
 * Tests the Excel import path against the shared host. SeedAsync builds on ValidateImportTests'
 * seed. It names the seller profile, gives it an address and makes sure one province, district and
 * subdistrict exist. Workbook then writes a 13-sheet file whose data rows use that seller and
 * address. The tests pass it to IExcelService.CreateTaskAsync or straight to IConvertorService.
 * They check the result, the feedback copy stored on disk, the import history row and the request
 * logs the event consumer writes. CoinService.PaidForTests is a static switch, set only around the
 * calls that should be charged and cleared right after.
 */
using System.Globalization;
using ClosedXML.Excel;
using EventBus.Abstractions;
using EventBus.Events;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using OfficeOpenXml;
using valdaRia.Core.Domain.CoreModels;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.Services;
using valdaRia.Domain.Core.Models;
using valdaRia.Infrastructure.Core.Services;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class ExcelUploadTests(HostFixture host)
{
    /// <summary>A seeded company whose profile has a name of its own (the workbook's first column names the seller); the buyers' address is in Nakhon Pathom.</summary>
    private async Task<(string Code, string TaxId)> SeedAsync()
    {
        // Only the tax id and the company code of the other class's seed are kept; the tax id
        // locates the feedback copy on disk.
        var (_, taxId, code) = await new ValidateImportTests(host).SeedAsync();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // The profile's code is the company code plus "0001". ExecuteUpdateAsync writes straight
        // to the database without loading or tracking the row.
        await db.CompanyProfiles.Where(p => p.CompanyCode == code + "0001")
            .ExecuteUpdateAsync(s => s.SetProperty(p => p.CompanyName, "Seller " + code).SetProperty(p => p.Address1, "1 Road").SetProperty(p => p.CountryCode, "TH"));
        // The host and its database are shared, so the geography rows are added only by the first
        // run that finds province "73" missing.
        if (await db.Provinces.FindAsync("73") == null)
        {
            db.Provinces.Add(new Province { ProvinceCode = "73", ProvinceName = "นครปฐม" });
            db.Districts.Add(new District { DistrictCode = "7301", DistrictName = "เมืองนครปฐม", ProvinceCode = "73" });
            db.SubDistricts.Add(new SubDistrict { SubDistrictCode = "730101", SubDistrictName = "พระปฐมเจดีย์", DistrictCode = "7301" });
            await db.SaveChangesAsync();
        }

        return (code, taxId);
    }

    /// <summary>
    /// A workbook as ConvertExcelFileAsync reads it: rows on sheet 3 ("Data"), document types on
    /// sheet 12, discount types on sheet 13; each row gives document order, number, item, buyer
    /// name; the document date is a date cell. Made with EPPlus, as Excel saves them: EPPlus 4.5 loses the rows of a sheet saved
    /// with ClosedXML's "x:"-prefixed markup when it writes the feedback copy.
    /// </summary>
    private IFormFile Workbook(string code, params (string Order, string No, string Item, string Buyer)[] rows)
    {
        // Column numbers come from the same mapping options the converter reads, so the workbook
        // lines up with whatever columns are configured.
        var map = host.Services.GetRequiredService<IOptions<ExcelMappingModel>>().Value;
        using var package = new ExcelPackage();
        // Sheets are read by position, so all thirteen are created even though only sheets 3, 12
        // and 13 get content. Naming sheet 3 "Data" lets the feedback check find it by name.
        for (var i = 1; i <= 13; i++)
        {
            package.Workbook.Worksheets.Add(i == 3 ? "Data" : "Sheet" + i);
        }

        var sheets = package.Workbook.Worksheets;
        // Row 1 of sheet 12 pairs a code with "Tax Invoice", the same text every data row puts in
        // its document type column.
        sheets["Sheet12"].Cells[1, 1].Value = "388";
        sheets["Sheet12"].Cells[1, 3].Value = "Tax Invoice";
        // Sheet 13 pairs a code with "Discount", the same text as the header over the item
        // discount column.
        sheets["Sheet13"].Cells[1, 1].Value = "95";
        sheets["Sheet13"].Cells[1, 2].Value = "Discount";
        var data = sheets["Data"].Cells;
        // Row 1 is a header row, so data starts on row 2.
        data[1, 1].Value = "Seller";
        data[1, map.ItemDiscount].Value = "Discount";
        // Row r takes tuple r - 2. For example, three tuples fill rows 2, 3 and 4.
        for (var r = 2; r < rows.Length + 2; r++)
        {
            var (order, no, item, buyer) = rows[r - 2];
            // Every row shares the seller, the buyer's tax id, the branch and the address, and an
            // item of quantity 1 at price 100 with 7 percent VAT. Only order, number, item and
            // buyer name vary.
            foreach (var (column, value) in new[] { (1, $"Seller {code} - 00000"), (map.DocumentOrder, order), (map.DocumentType, "Tax Invoice"), (map.DocumentNo, no),
                (map.CustomerName, buyer), (map.CustomerTaxType, "TXID"), (map.CustomerTaxId, "1234567890121"),
                (map.CustomerBranchNo, "00000"), (map.CustomerBuildingNo, "2"), (map.CustomerSubDistrict, "พระปฐมเจดีย์"), (map.CustomerDistrict, "เมืองนครปฐม"),
                (map.CustomerProvince, "นครปฐม"), (map.CustomerPostcode, "73000"), (map.ItemNo, item), (map.ItemDescription, "Item " + item),
                (map.ItemQty, "1"), (map.ItemPrice, "100"), (map.ItemVatPercentage, "7") })
            {
                data[r, column].Value = value;
            }

            // The date is stored as a DateTime with a number format, so the cell holds a real date
            // rather than text. The Thai-culture test depends on that.
            data[r, map.DocumentDate].Value = new DateTime(2025, 1, 31, 10, 0, 0);
            data[r, map.DocumentDate].Style.Numberformat.Format = "yyyy-mm-dd hh:mm:ss";
        }

        // The stream starts at position 0, and the form file covers its whole length.
        var stream = new MemoryStream(package.GetAsByteArray());
        return new FormFile(stream, 0, stream.Length, "file", "upload.xlsx");
    }

    [Fact]
    public async Task CreateTaskAsync_StoresTheFeedbackCopy_AndQueuesOnlyOncePaid()
    {
        var (code, taxId) = await SeedAsync();
        // "X" plus the first 15 hex digits of a Guid gives a 16-character prefix, so document
        // numbers do not clash between runs on the shared database.
        var no = $"X{Guid.NewGuid():N}"[..16];
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IExcelService>();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // Counts the ImportExcel request logs whose raw data mentions a given document number.
        // This shows which documents reached the consumer.
        var imported = (string id) => db.RequestLogs.CountAsync(l => l.Action == "ImportExcel" && l.RawData.Contains(id));

        // Two rows of document A (two lines), document B without its buyer name.
        var unpaid = await service.CreateTaskAsync(Workbook(code, ("1", no + "A", "1", "Buyer"), ("1", no + "A", "2", "Buyer"), ("2", no + "B", "1", "")), code, default);
        // Only the second upload runs with the paid switch on.
        CoinService.PaidForTests = true;
        var paid = await service.CreateTaskAsync(Workbook(code, ("1", no + "C", "1", "Buyer"), ("2", no + "D", "1", "Buyer")), code, default);
        CoinService.PaidForTests = false;
        var map = host.Services.GetRequiredService<IOptions<ExcelMappingModel>>().Value;
        // The feedback copy of the unpaid upload is stored under
        // storage/Document/{taxId}/excelHistory/{HistoryId}.xlsx and is read back with ClosedXML.
        using var feedback = new XLWorkbook(Path.Combine("storage", "Document", taxId, "excelHistory", unpaid.HistoryId + ".xlsx"));
        // Each used row of the Data sheet becomes "status|reason". The header row is included,
        // which is why "Status|Reason" comes first.
        var cells = feedback.Worksheet("Data").RowsUsed().Select(r => r.Cell(map.ValidationStatus).GetString() + "|" + r.Cell(map.ValidationReason).GetString());

        // Document A (two lines) succeeds and B fails, so the counts are (1, 1).
        Assert.True(!unpaid.IsPaid && (unpaid.SuccessQty, unpaid.FailedQty) == (1, 1), unpaid.ErrorMessage);
        // Both rows of document A carry the same status and a duplicate note naming workbook rows
        // 2 and 3.
        const string merged = "Success|Duplicate document number found in row 2, row 3. Only the first occurrence will be processed.";
        Assert.Equal(["Status|Reason", merged, merged, "Failed|Buyer Trade Party Name is required."], cells);
        Assert.True(paid.IsPaid && paid.Validate, paid.ErrorMessage);
        // SingleAsync throws if more than one history row exists for the company, so the unpaid
        // upload must not have stored one.
        var history = await db.FileImportHistories.SingleAsync(h => h.CompanyCode == code);
        // The file name is the history id. Two records, two successes, no failures and two coins
        // for the two documents C and D.
        Assert.Equal((paid.HistoryId.ToString(), 2, 2, 0, 2), (history.FileName, history.TotalRecord, history.SuccessQty, history.FailQty, history.CoinUsed));
        // One ImportExcelEvent carries both paid documents; events are consumed in order, so an unpaid one would show by now.
        Assert.True(await HostFixture.EventuallyAsync(async () => await imported(no + "C") == 1));
        // D also reached the consumer exactly once, and A never did.
        Assert.Equal((1, 0), (await imported(no + "D"), await imported(no + "A")));
    }

    [Fact]
    public async Task ConvertExcelFile_WritesDateCellsInTheGregorianCalendar_InAThaiCulture()
    {
        var (code, _) = await SeedAsync();
        var workbook = Workbook(code, ("1", "X1", "1", "Buyer"));
        var culture = CultureInfo.CurrentCulture;
        // th-TH uses the Thai Buddhist calendar by default, so culture-dependent formatting would
        // print 2568 instead of 2025. The workbook is built before the switch.
        CultureInfo.CurrentCulture = new CultureInfo("th-TH");
        try
        {
            using var scope = host.Services.CreateScope();
            var model = await scope.ServiceProvider.GetRequiredService<IConvertorService>().ConvertExcelFileAsync(code, workbook);

            // Expects the cell's date in Gregorian ISO form.
            Assert.Equal("2025-01-31T10:00:00", model.DeliveryModels.Single().Documents.Single().Header.ExchangedDocument.IssueDateTime);
        }
        finally
        {
            // Restored in finally so later tests keep their culture even when an assertion fails.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task CreateHSellerTradeParty_UnknownProvince_LeavesTheAddressCodesEmpty()
    {
        var map = host.Services.GetRequiredService<IOptions<ExcelMappingModel>>().Value;
        using var scope = host.Services.CreateScope();
        // CreateHSellerTradeParty is called on the concrete ConvertorService.
        var convertor = (ConvertorService)scope.ServiceProvider.GetRequiredService<IConvertorService>();

        // The input is keyed by column number; "Nowhere" matches no Province row.
        var seller = await convertor.CreateHSellerTradeParty(new Dictionary<int, string> { [map.SellerTaxId] = "1234567890121", [map.SellerProvince] = "Nowhere" });

        // The tax id is still copied to Id, while both address names stay null.
        Assert.Equal(("1234567890121", null, null), (seller.Id, seller.CountrySubDivisionName, seller.CityName));
    }

    [Fact]
    public async Task CreateTaskAsync_PublishFailingAfterTheCharge_StillRecordsTheHistory()
    {
        var (code, _) = await SeedAsync();
        using var scope = host.Services.CreateScope();
        // ActivatorUtilities builds ExcelService from the scope but takes FailingBus as its event
        // bus instead of the registered one.
        var service = ActivatorUtilities.CreateInstance<ExcelService>(scope.ServiceProvider, new FailingBus());

        CoinService.PaidForTests = true;
        var result = await service.CreateTaskAsync(Workbook(code, ("1", $"X{Guid.NewGuid():N}"[..16], "1", "Buyer")), code, default);
        CoinService.PaidForTests = false;

        // Publishing throws after the charge. The result is invalid, yet the history still records
        // the one coin used.
        Assert.False(result.Validate);
        Assert.Equal(1, (await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().FileImportHistories.SingleAsync(h => h.CompanyCode == code)).CoinUsed);
    }

    /// <summary>
    /// Every publish throws; subscribing does nothing.
    /// </summary>
    private sealed class FailingBus : IEventBus
    {
        public Task PublishAsync(IntegrationEvent @event, bool waitForConfirm = false, CancellationToken cancellationToken = default) => throw new InvalidOperationException("broker refused");
        public Task SubscribeAsync<TEvent, THandler>(string suffix) where TEvent : IntegrationEvent where THandler : IIntegrationEventHandler<TEvent> => Task.CompletedTask;
    }

    /// <summary>Sheets 12 and 13 are opened up front; without template rows on sheet 3 nothing is read.</summary>
    [Theory]
    [InlineData(2, "Exception occurred: ")]
    [InlineData(13, "Invalid Excel Template: No data rows found or data format is incorrect.")]
    public async Task CreateTaskAsync_WorkbookNotOfTheTemplate_GivesTheCodesAnswer(int sheets, string message)
    {
        var (code, _) = await SeedAsync();
        using var workbook = new XLWorkbook();
        // With sheets = 2, the workbook lacks sheets 12 and 13. With 13 sheets, no sheet has
        // template rows.
        for (var i = 1; i <= sheets; i++)
        {
            workbook.AddWorksheet("Sheet" + i).Cell(1, 1).Value = "Unknown seller";
        }

        var stream = new MemoryStream();
        // Written with ClosedXML into memory; the form file is given offset 0 and the full length.
        workbook.SaveAs(stream);
        using var scope = host.Services.CreateScope();

        var result = await scope.ServiceProvider.GetRequiredService<IExcelService>().CreateTaskAsync(new FormFile(stream, 0, stream.Length, "file", "other.xlsx"), code, default);

        Assert.False(result.Validate);
        Assert.StartsWith(message, result.ErrorMessage);
    }

    [Fact]
    public async Task ExportCsv_MovesTheJobTaskToExportData()
    {
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // A fresh Guid as the eTax number keeps the task unique in the shared database.
        var task = new JobTask { EtaxNo = Guid.NewGuid().ToString(), JobStatus = JobStatus.Completed, DateCreated = DateTime.Now };
        db.JobTasks.Add(task);
        await db.SaveChangesAsync();

        Assert.True(await scope.ServiceProvider.GetRequiredService<IConvertorService>().ExportCsv(new DataImportModel { JobTaskID = task.Id }));
        // The statuses are compared as ints because JobStatus and ETaxJobTaskStatus are different
        // enum types. The status is read back with a projection query, so the database value is
        // what gets compared.
        Assert.Equal((int)ETaxJobTaskStatus.ExportData, (int)await db.JobTasks.Where(j => j.Id == task.Id).Select(j => j.JobStatus).SingleAsync());
    }
}
