/*
 * Exercises the PDF-side services of the shared host against data each test seeds under fresh
 * GUID-based keys, so that tests sharing the host do not collide on rows. Each test opens its own
 * DI scope and seeds what it needs through ValdaRiaDbContext or storage: companies, products,
 * template tokens, logos or addresses. It then calls IPdfService, IPrintnetService or
 * IConvertorService and checks the returned bytes or model. The PrintNet cache test depends on two
 * scopes run in order: the first stores and reads a parameter row, and the second shows that a
 * later database change is not seen.
 */
using System.Text;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Core.Generator.ViewModels.PrintNet;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

/// <summary>The PDF side: the PDF and PrintNet renderers and the PDF model (logo, addresses, Thai word breaks).</summary>
[Collection("host")]
public class PdfSideTests(HostFixture host)
{
    /// <summary>
    /// U+200B zero-width space; the convertor test expects it between the Thai words of an item
    /// name.
    /// </summary>
    private const string Zwsp = "\u200B";

    /// <summary>
    /// Runs the same assertions through three PdfService entry points: each renders a two-document
    /// delivery and must throw when a delivery holds a document with an empty Id.
    /// </summary>
    [Theory]
    [InlineData("generate")]
    [InlineData("preview")]
    [InlineData("re-generate")]
    public async Task PdfService_RendersTwoDocuments_AndReportsARefusedOne(string call)
    {
        using var scope = host.Services.CreateScope();
        var token = await SeedTemplateAsync(scope.ServiceProvider);
        var pdf = scope.ServiceProvider.GetRequiredService<IPdfService>();
        // The default arm takes "re-generate", so any string other than the first two also reaches
        // ReGeneratePdf.
        Func<DataImportModel, Task<GeneratePdfResult>> render = call switch
        {
            "generate" => data => pdf.GeneratePdf(data),
            "preview" => data => pdf.GeneratePdfPreview(data),
            _ => pdf.ReGeneratePdf,
        };

        var result = await render(Import(token, "INV-1", "INV-2"));

        Assert.True(result.IsSuccess);
        // The PDF bytes are read as ASCII to find the second document's Id, which shows that the
        // second document was rendered and not only the first.
        Assert.Contains("INV-2", Encoding.ASCII.GetString(result.Pdf));
        // INV-3 is valid but the empty Id is not, and the test expects the HttpRequestException to
        // reach the caller rather than come back as a failed result.
        await Assert.ThrowsAsync<HttpRequestException>(() => render(Import(token, "INV-3", "")));
    }

    [Fact]
    public async Task PdfService_GeneratePdfA3_ReturnsThePdf()
    {
        using var scope = host.Services.CreateScope();
        // The input bytes are only a PDF header line; the test checks just that the returned bytes
        // again start as a PDF.
        var bytes = await scope.ServiceProvider.GetRequiredService<IPdfService>()
            .GeneratePdfA3("out", "20250101", "T1", "388", "INV-1.pdf", "INV-1.xml", Encoding.ASCII.GetBytes("%PDF-1.4"));

        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(bytes));
    }

    [Fact]
    public async Task Printnet_GetParameterInternalAsync_ReadsTheStoredRow_ThenTheCache()
    {
        // A fresh workflow path per run keeps this row, and any value cached for it, apart from
        // other runs and tests.
        var workflow = $"wf-{Guid.NewGuid():N}";
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
            db.PrintNetParameters.Add(new PrintNetParameter { WorkflowPath = workflow, Parameter = Parameters("Stored") });
            await db.SaveChangesAsync();
            Assert.Equal("Stored", (await scope.ServiceProvider.GetRequiredService<IPrintnetService>().GetParameterInternalAsync(workflow))[0].ModuleName);
            // ExecuteUpdateAsync writes straight to the database without the change tracker, so
            // only a read that goes to the database could see "Changed".
            await db.PrintNetParameters.Where(p => p.WorkflowPath == workflow).ExecuteUpdateAsync(s => s.SetProperty(p => p.Parameter, Parameters("Changed")));
        }

        // A new scope brings a new DbContext and new scoped services; still getting "Stored" here
        // shows the parameters are cached beyond the scope that first read them.
        using (var scope = host.Services.CreateScope())
        {
            var parameters = await scope.ServiceProvider.GetRequiredService<IPrintnetService>().GetParameterInternalAsync(workflow);
            // All three values come from the JSON built by Parameters: the module name, plus the
            // record's CommandLine "-i" and Value "a.dat".
            Assert.Equal(("Stored", "-i", "a.dat"), (parameters[0].ModuleName, parameters[0].ParamRecords[0].CommandLine, parameters[0].ParamRecords[0].Value));
        }
    }

    [Fact]
    public async Task Printnet_GenerateAsync_ReturnsTheWorkflowResult()
    {
        using var scope = host.Services.CreateScope();
        var printnet = scope.ServiceProvider.GetRequiredService<IPrintnetService>();
        var workflow = $"wf-{Guid.NewGuid():N}";
        // No stored row: the parameters come from the print API.
        var parameters = await printnet.GetParameterInternalAsync(workflow);

        var result = await printnet.GenerateAsync(PrintNetVersion.V8, workflow, parameters);

        Assert.True(result.IsSuccess, result.GetErrorMessage());
        // For a workflow with no stored row, the test expects exactly two modules, Input then
        // Output, and a simple file that names the workflow's PDF.
        Assert.Equal(["Input", "Output"], result.Modules.Select(m => m.ModuleName));
        Assert.Contains($"{workflow}.pdf", Encoding.ASCII.GetString(result.SimpleFile));
    }

    [Theory]
    [InlineData("th-TH", "ตำบลคลองตัน อำเภอคลองเตย")]
    [InlineData("en-GB", "Khlong Tan, Khlong Toei,")]
    public async Task ConvertToPdf_FillsTheModelInTheChosenLanguage(string language, string subDistrictAndDistrict)
    {
        using var scope = host.Services.CreateScope();
        // The party fields below carry P, D and S codes built on this suffix, which the convertor
        // has to turn into names in the requested language.
        var code = await SeedAddressAsync(scope.ServiceProvider);
        // A 300x200 logo; the model is expected to carry it at 150x100, which halves each side and
        // keeps the aspect ratio.
        var profile = await SeedLogoAsync(scope.ServiceProvider, 300, 200);
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // The profile copies the seeded company's code, tax id, tenant and logo file name with
        // branch "00000", and the seller's TaxId below is that tax id followed by the same
        // "00000".
        db.CompanyProfiles.Add(new CompanyProfile { CompanyCode = profile.CompanyCode, CompanyName = profile.CompanyCode, TaxId = profile.TaxId, BranchNo = "00000", TenantId = profile.TenantId, LogoFileName = profile.LogoFileName });
        await db.SaveChangesAsync();
        var party = new { Sub = $"S{code}", District = $"D{code}", Province = $"P{code}" };
        var document = new Document
        {
            Header = new Header
            {
                ExchangedDocument = new HExchangedDocument { Id = "INV-1", LanguageCode = language },
                SellerTradeParty = new HSellerTradeParty { TaxId = profile.TaxId + "00000", BuildingNumber = "1", CitySubDivisionName = party.Sub, CityName = party.District, CountrySubDivisionName = party.Province, Postcode = "10110" },
                BuyerTradeParty = new HBuyerTradeParty { AddressLine1 = "2", CitySubDivisionName = party.Sub, CityName = party.District, CountrySubDivisionName = party.Province, Postcode = "10110" }
            },
            Details = [new Detail { IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem { Name = "ขอบคุณมาก" } }]
        };

        var model = await scope.ServiceProvider.GetRequiredService<IConvertorService>().ConvertToPdf(document, language);

        // The model wraps the caller's own document instance, so changes ConvertToPdf makes to it
        // are visible through the test's variable.
        Assert.Same(document, model.Document);
        Assert.StartsWith("data:image/png;base64,", model.Logo);
        // Splitting at the comma drops the data URI header; Image.Identify reads the PNG's size
        // without decoding its pixels.
        var logo = Image.Identify(Convert.FromBase64String(model.Logo.Split(',')[1]));
        Assert.Equal((150, 100), (logo.Width, logo.Height));
        Assert.Contains(subDistrictAndDistrict, model.SellerAddress);
        // The buyer line starts with AddressLine1 "2", then the same sub-district and district
        // text as the seller's address.
        Assert.StartsWith("2 " + subDistrictAndDistrict, model.BuyerAddress);
        // The item name is broken in place into three Thai words joined by zero-width spaces.
        Assert.Equal($"ขอบ{Zwsp}คุณ{Zwsp}มาก", document.Details[0].IncludedSupplyChainTradeLineItem.Name);
        Assert.NotNull(model.Phrase);
    }

    /// <summary>
    /// The $$ raw string treats single braces as JSON text and {{module}} as the interpolation,
    /// giving one module with one parameter record.
    /// </summary>
    private static string Parameters(string module) =>
        $$"""[{"ModuleName":"{{module}}","Type":0,"ParamRecords":[{"ModuleParamName":"in","CommandLine":"-i","Value":"a.dat"}]}]""";

    /// <summary>
    /// Builds one delivery with a fresh eTaxNo per call and one TypeCode 388 document per number,
    /// each with a single "Pen" line; an empty string yields a document with an empty Id.
    /// </summary>
    private static DataImportModel Import(string token, params string[] numbers) => new()
    {
        DeliveryModels =
        [
            new DeliveryModel
            {
                eTaxNo = $"E{Guid.NewGuid():N}",
                DeliveryInfo = new DeliveryInfo { TemplateToken = token },
                Documents = numbers.Select(n => new Document
                {
                    Header = new Header { ExchangedDocument = new HExchangedDocument { Id = n, TypeCode = "388" } },
                    Details = [new Detail { IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem { Name = "Pen" } }]
                }).ToList()
            }
        ]
    };

    /// <summary>
    /// Seeds a company, product P1 with template T1, and a token whose value is the company code
    /// itself, tying it to that product and template; returns the token.
    /// </summary>
    private static async Task<string> SeedTemplateAsync(IServiceProvider services)
    {
        var code = $"C{Guid.NewGuid():N}";
        var db = services.GetRequiredService<ValdaRiaDbContext>();
        db.Companies.Add(new Company { CompanyCode = code, GuId = Guid.NewGuid(), OutputPath = "out" });
        db.Products.Add(new Product { CompanyCode = code, ProductCode = "P1", TemplateNo = "T1" });
        db.TemplateTokens.Add(new TemplateToken { Token = code, CompanyCode = code, ProductCode = "P1", TemplateNo = "T1" });
        await db.SaveChangesAsync();
        return code;
    }

    /// <summary>A company with a PNG logo of the given size in its storage, and the profile naming it.</summary>
    private static async Task<CompanyProfileViewModel> SeedLogoAsync(IServiceProvider services, int width, int height)
    {
        // NextInt64 excludes its upper bound, so the tax id is always an 11-digit number, random
        // per run so storage paths and profile rows of different runs stay apart.
        var company = new Company { CompanyCode = $"C{Guid.NewGuid():N}", GuId = Guid.NewGuid(), TaxId = Random.Shared.NextInt64(10_000_000_000, 99_999_999_999).ToString() };
        var db = services.GetRequiredService<ValdaRiaDbContext>();
        db.Companies.Add(company);
        await db.SaveChangesAsync();
        using var image = new Image<Rgba32>(width, height);
        using var png = new MemoryStream();
        await image.SaveAsPngAsync(png);
        // The logo is written under the Logo prefix at {taxId}/logo/logo.png, and the file name
        // matches the LogoFileName returned below.
        var storage = await services.GetRequiredService<IStorageProviderFactory>().CreateCloudFlareStorageProviderAsync(company, company.TaxId);
        await storage.WriteAsync(company.CompanyCode, StorageR2PreFix.Logo, $"{company.TaxId}/logo/logo.png", png.ToArray(), default);
        return new CompanyProfileViewModel { TenantId = company.GuId, CompanyCode = company.CompanyCode, TaxId = company.TaxId, BranchCode = "00000", LogoFileName = "logo.png" };
    }

    private static async Task<string> SeedAddressAsync(IServiceProvider services)
    {
        // The first 8 hex characters of a GUID; the province, district and sub-district codes put
        // P, D or S in front of them, nine characters each.
        var code = Guid.NewGuid().ToString("N")[..8];
        var db = services.GetRequiredService<ValdaRiaDbContext>();
        // Each level holds a Thai and an English name and points to its parent by code, so the
        // same codes can yield Thai or English address text.
        db.Provinces.Add(new Province { ProvinceCode = $"P{code}", ProvinceName = "กรุงเทพมหานคร", ProvinceNameEn = "Bangkok" });
        db.Districts.Add(new District { DistrictCode = $"D{code}", DistrictName = "คลองเตย", DistrictNameEn = "Khlong Toei", ProvinceCode = $"P{code}" });
        db.SubDistricts.Add(new SubDistrict { SubDistrictCode = $"S{code}", SubDistrictName = "คลองตัน", SubDistrictNameEn = "Khlong Tan", DistrictCode = $"D{code}" });
        await db.SaveChangesAsync();
        return code;
    }
}
