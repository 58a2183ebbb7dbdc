/*
 * Checks the document builders of IETaxGoService with one shared form. Each builder is looked up
 * by name through reflection, and the form is converted to that builder's view-model type.
 * WithProfileAsync first makes sure a seller profile with this class's tax id exists, and hands
 * back the scope the service lives in. Each test disposes that scope once its own checks finish.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class DocumentBuilderTests(HostFixture host)
{
    /// <summary>
    /// A random 13-digit tax id, fixed for the process, so all tests of this class share one seller
    /// profile and find it by this id.
    /// </summary>
    private static readonly string TaxId = Random.Shared.NextInt64(1_000_000_000_000, 9_999_999_999_999).ToString();

    /// <summary>One form that fills every builder's view model: two lines, a header discount, a reference.</summary>
    private static JObject Form(string sellerKey) => JObject.FromObject(new
    {
        SellerKey = sellerKey, BranchCode = "00000", TemplateToken = "token", DocumentNo = $"D{Guid.NewGuid():N}",
        IssueDateTime = "2025-01-02T00:00:00", CreatedDate = "2025-01-02T00:00:00", Email = "buyer@example.com", Mobile = "0812345678",
        BuyerDetail = new { CustomerType = "TXID", TaxID = "0105551234567", CustomerName = "Buyer", Address = "9 Road", SubDistrict = "S", District = "D", Province = "P", PostCode = "10200" },
        ItemProducts = new[]
        {
            new { Number = "1", ProductCode = "A", ProductName = "A", Quantity = 3m, UnitName = "EA", PricePerItem = 50m, Discount = 10m, PercentVAT = 7m, TotalAmount = 140m, TotalVATAmount = 9.8m, TotalNetAmount = 149.8m },
            new { Number = "2", ProductCode = "B", ProductName = "B", Quantity = 1m, UnitName = "EA", PricePerItem = 100m, Discount = 0m, PercentVAT = 7m, TotalAmount = 100m, TotalVATAmount = 7m, TotalNetAmount = 107m },
        },
        DisCount = new { Amount = 5m, Description = "" },
        TotalItemAmount = "240", TaxBasisTotalAmount = "235", TaxTotalAmount = "16.45", GrandTotal = "251.45", IncludedVAT = false,
        Reason = "price", ReasonCode = "CDNG01", ReferenceDocument = new { ReferenceNo = "R1", ReferenceCode = "388", IssueDateTime = "2024-12-01T00:00:00" },
    });

    /// <summary>
    /// The caller owns the returned scope and must dispose it after using the service, which was
    /// resolved from it.
    /// </summary>
    private async Task<(IServiceScope Scope, IETaxGoService Service)> WithProfileAsync()
    {
        var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // The profile is inserted only once. Later calls find it by tax id and reuse the rows.
        if (!db.CompanyProfiles.Any(p => p.TaxId == TaxId))
        {
            // The profile's company code is the system user's company code plus "01".
            var companyCode = scope.ServiceProvider.GetRequiredService<ISystemUser>().CompanyCode;
            db.Provinces.Add(new Province { ProvinceCode = $"P{TaxId}", ProvinceName = "กรุงเทพมหานคร" });
            db.Districts.Add(new District { DistrictCode = $"D{TaxId}", DistrictName = "พระนคร", ProvinceCode = $"P{TaxId}" });
            // SubDistrictCode "unknown" matches no subdistrict, so GetSellerInfo is expected to
            // return a null SubDistrict.
            db.CompanyProfiles.Add(new CompanyProfile { CompanyCode = companyCode + "01", CompanyName = "Seller Co", TaxId = TaxId, BranchNo = "00000", PostCode = "10200", Address1 = "1 Road", CountryCode = "TH", ProvinceCode = $"P{TaxId}", DistrictCode = $"D{TaxId}", SubDistrictCode = "unknown" });
            await db.SaveChangesAsync();
        }

        return (scope, scope.ServiceProvider.GetRequiredService<IETaxGoService>());
    }

    [Theory]
    [InlineData(nameof(IETaxGoService.GenerateTaxInvoiceAsync), "388")]
    [InlineData(nameof(IETaxGoService.GenerateDebitNoteAsync), "80")]
    [InlineData(nameof(IETaxGoService.GenerateCreditNoteAsync), "81")]
    [InlineData(nameof(IETaxGoService.GenerateInvoiceAsync), "380")]
    [InlineData(nameof(IETaxGoService.GenerateReceiptAsync), "T01")]
    [InlineData(nameof(IETaxGoService.GenerateInvoiceAndTaxInvoiceAsync), "T02")]
    [InlineData(nameof(IETaxGoService.GenerateReceiptAndTaxInvoiceAsync), "T03")]
    [InlineData(nameof(IETaxGoService.GenerateDeliveryOrderAndTaxInvoiceAsync), "T04")]
    [InlineData(nameof(IETaxGoService.GenerateAbbreviatedTaxInvoiceAsync), "T05")]
    [InlineData(nameof(IETaxGoService.GenerateReceiptAbbreviatedTaxInvoiceAsync), "T06")]
    public async Task Builder_ReturnsOneDocument_WithTypeCodeSellerAndTotals(string builder, string typeCode)
    {
        var (scope, service) = await WithProfileAsync();
        using var _ = scope;
        var model = await Build(service, builder, TaxId);

        var document = Assert.Single(model.Documents);
        Assert.Equal(typeCode, document.Header.ExchangedDocument.TypeCode);
        // The seller tax id is expected as the 13-digit tax id followed by the 5-digit branch
        // 00000.
        Assert.Equal(("Seller Co", TaxId + "00000", "10200"), (document.Header.SellerTradeParty.Name, document.Header.SellerTradeParty.TaxId, document.Header.SellerTradeParty.Postcode));
        Assert.Equal(["140", "100"], document.Details.Select(d => d.SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount));
        Assert.Equal("251.45", document.Header.SpecifiedTradeSettlementHeaderMonetarySummation.GrandTotalAmount);
        Assert.Equal("5", document.Header.SpecifiedTradeAllowance.ActualAmount);
    }

    [Theory]
    [InlineData(nameof(IETaxGoService.GenerateDebitNoteAsync))]
    [InlineData(nameof(IETaxGoService.GenerateCreditNoteAsync))]
    public async Task Note_RefersToTheReferencedDocument_WithItsOwnDate(string builder)
    {
        var (scope, service) = await WithProfileAsync();
        using var _ = scope;
        // The reference must keep the form's own date, 2024-12-01, not the document's issue date.
        var reference = Assert.Single((await Build(service, builder, TaxId)).Documents).Header.AdditionalReferencedDocument;
        Assert.Equal(("R1", "2024-12-01T00:00:00", "388"), (reference.IssueAssignedId, reference.IssueDateTime, reference.ReferenceTypeCode));
    }

    [Fact]
    public async Task ReplacedTaxInvoice_TakesLinesAndTotalsFromTheOriginal()
    {
        var (scope, service) = await WithProfileAsync();
        using var _ = scope;
        var original = $"R{Guid.NewGuid():N}";
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // The original's stored lines and total of 256.8 differ from the form's 251.45. The
        // assertions below therefore show which source the builder used.
        db.JobTaskDetails.Add(new JobTaskDetail
        {
            EtaxNo = original, DocumentNo = original, DocumentType = "388", DateDocument = new DateTime(2024, 12, 1), Price = 240m, Vat = 16.8m, Total = 256.8m, Discount = 0m, TaxIdSchemeId = "TXID",
            JobTaskDetailItems = [new() { LineId = "1", NetLineTotalAmount = "140" }, new() { LineId = "2", NetLineTotalAmount = "100" }],
        });
        await db.SaveChangesAsync();
        var form = Form(TaxId);
        // Pointing the form's reference at the stored original makes the builder use that
        // original.
        form["ReferenceDocument"]!["ReferenceNo"] = original;

        var document = Assert.Single((await service.GenerateReplacedTaxInvoiceAsync(form.ToObject<ReplacedTaxInvoiceViewModel>()!)).Documents);

        Assert.Equal(("388", "Seller Co"), (document.Header.ExchangedDocument.TypeCode, document.Header.SellerTradeParty.Name));
        Assert.Equal(["140", "100"], document.Details.Select(d => d.SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount));
        Assert.Equal(("256.8", original, "2024-12-01T00:00:00"), (document.Header.SpecifiedTradeSettlementHeaderMonetarySummation.GrandTotalAmount, document.Header.AdditionalReferencedDocument.IssueAssignedId, document.Header.AdditionalReferencedDocument.IssueDateTime));
    }

    /// <summary>The seller is the form's seller, the buyer's address as in the other builders; the tax is the lines' VAT.</summary>
    [Theory]
    [InlineData(7, "16.8", "251.8")]
    [InlineData(0, "9.8", "244.8")]
    public async Task MapCalculateTaxInvoice_ComputesTotalsFromTheLines(decimal secondLineVat, string tax, string grandTotal)
    {
        var (scope, service) = await WithProfileAsync();
        using var _ = scope;
        var form = Form(TaxId);
        // Second line at 7%: tax 9.8 + 7 = 16.8, grand 235 + 16.8 = 251.8. At 0%: tax 9.8, grand
        // 244.8. The basis stays 235 in both cases.
        form["ItemProducts"]![1]!["PercentVAT"] = secondLineVat;

        var document = Assert.IsType<DocumentOneHeader>(await service.MapCalculateTaxInvoiceAsync(form.ToObject<TaxInvoiceViewModel>()!));

        var (seller, buyer, totals) = (document.Header.SellerTradeParty, document.Header.BuyerTradeParty, document.Header.SpecifiedTradeSettlementHeaderMonetarySummation);
        Assert.Equal(("Seller Co", TaxId + "00000", "D", "P"), (seller.Name, seller.TaxId, buyer.CityName, buyer.CountrySubDivisionName));
        // The rate is expected as "7.00". Line and basis totals, 240 and 235, come back as the
        // form's texts.
        Assert.Equal(("7.00", "240", "235", tax, grandTotal), (document.Header.ApplicableTradeTax.CalculatedRate, totals.LineTotalAmount, totals.TaxBasisTotalAmount, totals.TaxTotalAmount, totals.GrandTotalAmount));
    }

    [Fact]
    public async Task GetSellerInfo_ReturnsTheProfilesAddress()
    {
        var (scope, service) = await WithProfileAsync();
        using var _ = scope;
        var address = Assert.Single((await service.GetSellerInfoAsync()).CompanyAddresses, a => a.TaxId == TaxId);
        Assert.Equal(("Seller Co", "00000", "1 Road", "10200"), (address.CompanyName, address.BranchCode, address.Address1, address.PostCode));
        // Province and district names resolve from the codes seeded with the profile; the unknown
        // subdistrict code gives null.
        Assert.Equal(("กรุงเทพมหานคร", "พระนคร", null), (address.Province, address.District, address.SubDistrict));
    }

    private static async Task<DataImportModelOneHeader> Build(IETaxGoService service, string builder, string sellerKey)
    {
        // GetMethod by name needs the builder name to be unique on the interface; the ! assumes it
        // exists.
        var method = typeof(IETaxGoService).GetMethod(builder)!;
        // The form is converted to the type of the builder's first parameter, so one JObject
        // serves every view model.
        var viewModel = Form(sellerKey).ToObject(method.GetParameters()[0].ParameterType);
        // Invoke returns the builder's task as object. Casting it to
        // Task<DataImportModelOneHeader> requires every builder named in the theories to return
        // that type.
        return await (Task<DataImportModelOneHeader>)method.Invoke(service, [viewModel])!;
    }
}
