/*
 * Exercises validation through two routes: ValidateJson and ValidateCsv on the service, and the
 * IValidationService overloads for a manual job task and for a single delivery. SeedAsync creates
 * a linked company, profile, product and template token. Document builds a one-document delivery
 * JSON that passes the field rules, and SendImportTests reuses both helpers. Each test then breaks
 * one thing, such as a token, a seller tax id, a stored document number or a field value, and
 * asserts on Validate and the error text.
 */
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class ValidateImportTests(HostFixture host)
{
    /// <summary>
    /// Index 1 in the path is the second delivery, where Import leaves the seller tax id empty.
    /// </summary>
    private const string SellerTaxIdRequired = "Deliverys[1].Document[0].Header.SellerTradeParty.TaxId is required.";

    /// <summary>Seeds a company with one profile, product and template token; returns the token, tax id and company code.</summary>
    internal async Task<(string Token, string TaxId, string CompanyCode)> SeedAsync()
    {
        // "C" plus six hex digits, seven characters in all.
        var code = $"C{Guid.NewGuid():N}"[..7];
        // Thirteen digits, each '1' to '9', taken from a byte mod 9: a byte of 200 gives 200 % 9 =
        // 2, so '3'. With no zeros, the value can never be the all-zero string GetTaxIdType
        // rejects.
        var taxId = string.Concat(Guid.NewGuid().ToByteArray().Take(13).Select(b => (char)('1' + b % 9)));
        var token = Guid.NewGuid().ToString();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // The company carries only CompanyProfile, not the DuplicateInvoiceAllowed or
        // ReviseInvoice flags that the duplicate-number theory passes in.
        db.Companies.Add(new Company { CompanyCode = code, CompanyName = "Seller", TaxId = taxId, GuId = Guid.NewGuid(), EnabledFeatures = EnabledFeatures.CompanyProfile });
        // The profile code is the company code plus 0001, and the product points back to it, so
        // the chain token to product to profile links up.
        db.CompanyProfiles.Add(new CompanyProfile { CompanyCode = code + "0001", CompanyName = "Seller", TaxId = taxId, BranchNo = "00000", PostCode = "10110",
            ProvinceCode = "10", DistrictCode = "1001", SubDistrictCode = "100101", BuildingNumber = "1" });
        db.Products.Add(new Product { CompanyCode = code, ProductCode = "P1", TemplateNo = "1", CompanyProfileCode = code + "0001" });
        // This random token string is what deliveries put in DeliveryInfo.TemplateToken.
        db.TemplateTokens.Add(new TemplateToken { Token = token, CompanyCode = code, ProductCode = "P1", TemplateNo = "1" });
        await db.SaveChangesAsync();
        return (token, taxId, code);
    }

    /// <summary>
    /// In this $$ raw string, doubled braces interpolate and single braces stay as JSON.
    /// DateParseHandling.None keeps the date fields as their literal strings instead of DateTime
    /// values. The amounts agree: a line total of 100, tax 7 at rate 7, grand total 107.
    /// </summary>
    internal static JObject Document(string token, string sellerTaxId, string id) => JsonConvert.DeserializeObject<JObject>($$"""
        {
          "DeliveryInfo": { "TemplateToken": "{{token}}" },
          "Documents": [{
            "Header": {
              "ExchangedDocument": { "Id": "{{id}}", "Name": "Tax Invoice", "TypeCode": "388", "IssueDateTime": "2025-01-31T10:00:00", "CreationDateTime": "2025-01-31T10:00:00" },
              "SellerTradeParty": { "Name": "Seller", "TaxId": "{{sellerTaxId}}", "AddressLine1": "1 Road", "CountryId": "TH" },
              "BuyerTradeParty": { "Name": "Buyer", "TaxId": "1234567890121", "AddressLine1": "2 Road", "CountryId": "TH", "Postcode": "10200" },
              "AdditionalReferencedDocument": {}, "SpecifiedTradeAllowance": {}, "SpecifiedTradeCharge": {}, "Custom": {},
              "ApplicableTradeTax": { "CurrencyCode": "THB", "TypeCode": "VAT", "CalculatedRate": "7", "BasisAmount": "100", "CalculatedAmount": "7" },
              "SpecifiedTradeSettlementHeaderMonetarySummation": { "LineTotalAmount": "100", "TaxBasisTotalAmount": "100", "TaxTotalAmount": "7", "GrandTotalAmount": "107" }
            },
            "Details": [{
              "IncludedSupplyChainTradeLineItem": { "LineId": "1", "Name": "Item", "ChargeAmount": "100", "BilledQuantity": "1" },
              "ApplicableTradeTax": { "TypeCode": "VAT", "CalculatedRate": "7", "BasisAmount": "100", "CalculatedAmount": "7" },
              "SpecifiedTradeAllowance": {}, "Custom": {}, "SubDetails": [],
              "SpecifiedTradeSettlementMonetarySummation": { "TaxTotalAmount": "7", "NetLineTotalAmount": "100", "NetIncludingTaxesLineTotalAmount": "107" }
            }]
          }]
        }
        """, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })!;

    /// <summary>Two deliveries of one document each; the second seller's tax id left empty when asked.</summary>
    private static JObject Import(string token, string taxId, bool emptySellerTaxId) =>
        new() { ["DeliveryModels"] = new JArray(Document(token, taxId + "00000", "INV-1"), Document(token, emptySellerTaxId ? "" : taxId + "00000", "INV-2")) };

    /// <summary>A known token validates; an unknown or missing one is reported.</summary>
    [Theory]
    [InlineData(true, null)]
    [InlineData(false, "Deliverys[0].DeliveryInfo.TemplateToken : Invalid TemplateToken(0)")]
    [InlineData(null, "Deliverys[0].DeliveryInfo.TemplateToken : Invalid TemplateToken(0)")]
    public async Task ValidateJson_GivesTheCodesResult(bool? knownToken, string? message)
    {
        // A false knownToken uses a fresh random GUID and a null one blanks the token; both are
        // expected to be reported against the first delivery, index (0).
        var (token, taxId, _) = await SeedAsync();
        using var scope = host.Services.CreateScope();
        var json = Import(knownToken == true ? token : Guid.NewGuid().ToString(), taxId, false);
        if (knownToken == null)
        {
            // Sets a JSON null rather than removing the property.
            json["DeliveryModels"]![0]!["DeliveryInfo"]!["TemplateToken"] = null;
        }

        var result = await scope.ServiceProvider.GetRequiredService<IETaxGoService>().ValidateJson(json);

        Assert.True(result.Validate == (message == null), result.ErrorMessage);
        // For the valid row the expected text is empty, which any message contains, so only
        // Validate is checked there.
        Assert.Contains(message ?? "", result.ErrorMessage);
    }

    [Fact]
    public async Task ValidateJson_OneHeaderLayout_IsValidatedPerDocument()
    {
        var (token, taxId, _) = await SeedAsync();
        using var scope = host.Services.CreateScope();
        // Flattens into the one-header layout, with every document carrying its delivery's
        // DeliveryInfo; the second seller tax id is empty.
        var documents = Import(token, taxId, true)["DeliveryModels"]!.Select(d => { var doc = (JObject)d["Documents"]![0]!; doc["DeliveryInfo"] = d["DeliveryInfo"]; return doc; });

        var result = await scope.ServiceProvider.GetRequiredService<IETaxGoService>().ValidateJson(new JObject { ["Documents"] = new JArray(documents) });

        Assert.False(result.Validate);
        // Items are reported per document, and the error still names Deliverys[1], so each
        // document is treated as its own delivery.
        Assert.Equal(2, result.Items.Count);
        Assert.True(result.Items[0].Validate);
        Assert.Contains(SellerTaxIdRequired, result.Items[1].ErrorMessage);
    }

    /// <summary>Each delivery is written with its own template token.</summary>
    [Fact]
    public async Task ValidateCsv_OnTheCsvConvertCsvWrites_GivesTheJsonResult()
    {
        // Two companies, so the CSV carries two different template tokens; both items must come
        // back valid.
        var (token, taxId, _) = await SeedAsync();
        var (other, otherTaxId, _) = await SeedAsync();
        using var scope = host.Services.CreateScope();
        var model = new JObject { ["DeliveryModels"] = new JArray(Document(token, taxId + "00000", "INV-1"), Document(other, otherTaxId + "00000", "INV-2")) }.ToObject<DataImportModel>()!;
        var csv = Encoding.UTF8.GetString(await scope.ServiceProvider.GetRequiredService<IConvertorService>().ConvertCsv(model));

        var result = await scope.ServiceProvider.GetRequiredService<IETaxGoService>().ValidateCsv(csv);

        Assert.True(result.Validate, result.ErrorMessage);
        Assert.Equal(2, result.Items.Count);
    }

    [Fact]
    public async Task ValidationOfManualJobTask_FlagsOtherCompaniesAndExistingNumbers()
    {
        var (_, _, code) = await SeedAsync();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // Stores INV-1 for this company under a fresh eTaxNo, so the number already exists when
        // the task is validated.
        db.JobTaskDetails.Add(new JobTaskDetail { EtaxNo = Guid.NewGuid().ToString(), DocumentNo = "INV-1", DocumentType = "388", CompanyCode = code, ProductCode = "P1", DateCreated = DateTime.Now, DateDocument = DateTime.Now });
        await db.SaveChangesAsync();
        // The first detail repeats the stored number; the second names another company.
        var task = new JobTaskManualDto
        {
            CompanyCode = code,
            JobTaskDetails = [new() { CompanyCode = code, DocumentNo = "INV-1", DocumentType = "388" }, new() { CompanyCode = "OTHER", DocumentNo = "INV-2", DocumentType = "388" }]
        };

        var result = await scope.ServiceProvider.GetRequiredService<IValidationService>().Validation(task);

        Assert.False(result.Validate);
        // The expected order lists the company mismatch before the duplicate, even though the
        // duplicate detail comes first in the input.
        Assert.Equal(["Company `OTHER` is not equal to `" + code + "`", "DocumentNo INV-1 already exists."], result.Items.Select(i => i.ErrorMessage));
    }

    /// <summary>A stored number is refused, unless the company allows duplicates or revises it.</summary>
    [Theory]
    [InlineData(EnabledFeatures.None, null, true)]
    [InlineData(EnabledFeatures.DuplicateInvoiceAllowed, null, false)]
    [InlineData(EnabledFeatures.ReviseInvoice, "revise", false)]
    public async Task ValidationOfOneDelivery_RefusesAStoredNumber(EnabledFeatures features, string? action, bool refused)
    {
        var (token, taxId, code) = await SeedAsync();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        db.JobTaskDetails.Add(new JobTaskDetail { EtaxNo = Guid.NewGuid().ToString(), DocumentNo = "INV-1", DocumentType = "388", CompanyCode = code, ProductCode = "P1", DateCreated = DateTime.Now, DateDocument = DateTime.Now });
        await db.SaveChangesAsync();
        var json = Document(token, taxId + "00000", "INV-1");
        // Null for the first two rows, "revise" for the ReviseInvoice row.
        json["DeliveryInfo"]!["CustomAction"] = action;

        // The features come from the theory row, and the template token is built in memory rather
        // than read back from the database.
        var result = await scope.ServiceProvider.GetRequiredService<IValidationService>()
            .Validation(json.ToObject<DeliveryModel>()!, new TemplateToken { CompanyCode = code, ProductCode = "P1", TemplateNo = "1" }, 0, features);

        Assert.Equal(refused, result.ErrorMessage.Contains("DocumentNo INV-1 already exists."));
    }

    /// <summary>The rules one document rests on: type and purpose codes, tax ids and totals.</summary>
    [Theory]
    [InlineData(null, null, null)]
    [InlineData("ExchangedDocument.TypeCode", "390", "ExchangedDocument.TypeCode : Invalid value entered.")]
    [InlineData("ExchangedDocument.PurposeCode", "CDNG01", "ExchangedDocument.PurposeCode Invalid value entered.")]
    [InlineData("ExchangedDocument.PurposeCode", "TIVC99", "ExchangedDocument.Purpose is required.")]
    [InlineData("ExchangedDocument.TypeCode", "80", "ExchangedDocument.PurposeCode is required.")]
    [InlineData("SellerTradeParty.TaxId", "0000000000000", "SellerTradeParty.TaxId : Invalid value entered.")]
    [InlineData("SpecifiedTradeSettlementHeaderMonetarySummation.GrandTotalAmount", "107 THB", "GrandTotalAmount : Invalid value entered.")]
    [InlineData("SpecifiedTradeSettlementHeaderMonetarySummation.TaxTotalAmount", "", "TaxTotalAmount is required.")]
    public async Task ValidationOfOneDelivery_AppliesTheFieldRules(string? field, string? value, string? message)
    {
        // An unseeded random token and, below, an empty TemplateToken. The seller tax id is 13
        // digits plus a 00000 branch.
        var json = Document(Guid.NewGuid().ToString(), "123456789012100000", "INV-1");
        var seller = (JObject)json.SelectToken("Documents[0].Header.SellerTradeParty")!;
        // Adds the seller address fields so the baseline row passes.
        seller.Merge(JObject.Parse("""{ "Postcode": "10110", "CountrySubDivisionName": "10", "CityName": "1001", "CitySubDivisionName": "100101", "BuildingNumber": "1" }"""));
        if (field != null)
        {
            // Field names have exactly two parts: "SellerTradeParty.TaxId" sets
            // Documents[0].Header.SellerTradeParty.TaxId, and the empty-string row stores ""
            // rather than removing the field.
            var part = field.Split('.');
            json.SelectToken("Documents[0].Header." + part[0])![part[1]] = value;
        }

        using var scope = host.Services.CreateScope();
        var result = await scope.ServiceProvider.GetRequiredService<IValidationService>().Validation(json.ToObject<DeliveryModel>()!, new TemplateToken());

        Assert.True(result.Validate == (message == null), result.ErrorMessage);
        Assert.Contains(message ?? "", result.ErrorMessage);
    }
}
