/*
 * Runs the D365, FlowAccount, Shopee and Lazada event handlers and converters inside the test
 * host. Handler tests seed a company, handle an event once unpaid and once paid, and then check
 * two things. The first is the lines captured from standard error. The second is the RequestLogs
 * rows written for the import, polled until they show the expected document numbers. Converter
 * tests call IConvertorService directly and compare amounts in the resulting document with
 * hand-computed values.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using EventBus.Abstractions;
using EventBus.Events;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Infrastructure.Core.Services;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

/// <summary>The channel consumers (D365, FlowAccount, Shopee, Lazada) against the platforms' stand-ins.</summary>
[Collection("host")]
public class ChannelConsumerTests(HostFixture host)
{
    /// <summary>
    /// Every line written to standard error by any test in this process. Assertions look for texts
    /// holding per-test random codes, so lines from other tests never match.
    /// </summary>
    private static readonly ConcurrentQueue<string> Logged = new();

    /// <summary>
    /// A static constructor runs once, before the first test of this class, so the redirect and the
    /// key below are set up once and shared by all its tests.
    /// </summary>
    static ChannelConsumerTests()
    {
        // The Exceptionless stand-in writes its events to standard error.
        Console.SetError(TextWriter.Synchronized(new Tee(Console.Error)));
        // An existing key is kept; otherwise a random 32-byte key is set. Encrypt reads this same
        // variable, so it always uses the key present in the process.
        if (Environment.GetEnvironmentVariable("VALDARIA_ENCRYPTION_KEY") == null)
        {
            Environment.SetEnvironmentVariable("VALDARIA_ENCRYPTION_KEY", Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)));
        }
    }

    /// <summary>A seeded company whose profile belongs to it and has an address in Bangkok (10200); returns its code and profile id.</summary>
    private async Task<(string Code, int ProfileId)> SeedAsync()
    {
        // Reuses the company seeding of ValidateImportTests. The company's profile code is its
        // code plus "0001".
        var (_, _, code) = await new ValidateImportTests(host).SeedAsync();
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // The profile is tied to its company by setting TenantId to the company's GuId, then given
        // an address line and country TH.
        var tenantId = await db.Companies.Where(c => c.CompanyCode == code).Select(c => c.GuId).SingleAsync();
        await db.CompanyProfiles.Where(p => p.CompanyCode == code + "0001").ExecuteUpdateAsync(s => s.SetProperty(p => p.TenantId, tenantId).SetProperty(p => p.Address1, "1 Road").SetProperty(p => p.CountryCode, "TH"));
        // The address codes here are fixed, not random, so they are added only on the first call.
        // A second insert of province "10" would clash on its key.
        if (await db.Provinces.FindAsync("10") == null)
        {
            db.Provinces.Add(new Province { ProvinceCode = "10", ProvinceName = "กรุงเทพมหานคร", ProvinceNameEn = "Bangkok" });
            db.Districts.Add(new District { DistrictCode = "1001", DistrictName = "พระนคร", ProvinceCode = "10" });
            db.SubDistricts.Add(new SubDistrict { SubDistrictCode = "100101", SubDistrictName = "พระบรมมหาราชวัง", DistrictCode = "1001" });
            db.Posts.Add(new Post { PostCode = "10200", SubDistrictCode = "100101" });
            await db.SaveChangesAsync();
        }

        return (code, await db.CompanyProfiles.Where(p => p.CompanyCode == code + "0001").Select(p => p.CompanyProfileId).SingleAsync());
    }

    private async Task AddAsync(params object[] rows)
    {
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        db.AddRange(rows);
        await db.SaveChangesAsync();
    }

    /// <summary>Handles the event with the handler the host registers for it, unpaid or paid.</summary>
    private async Task HandleAsync<T>(T @event, bool paid) where T : IntegrationEvent
    {
        using var scope = host.Services.CreateScope();
        // CoinService.PaidForTests is a static switch. The finally block sets it back to false
        // even if the handler throws, so the next call starts unpaid. Tests in one xUnit
        // collection run one at a time, so the switch is not shared between concurrent runs.
        CoinService.PaidForTests = paid;
        try
        {
            await scope.ServiceProvider.GetRequiredService<IIntegrationEventHandler<T>>().Handle(@event);
        }
        finally
        {
            CoinService.PaidForTests = false;
        }
    }

    /// <summary>Whether the import the consumer published reached SendJson with exactly these of the document numbers.</summary>
    private async Task<bool> ImportedAsync(string module, string[] numbers, params string[] expected) => await HostFixture.EventuallyAsync(async () =>
    {
        using var scope = host.Services.CreateScope();
        // Picks the logged raw data of every request whose Action is this module, e.g.
        // "ImportD365".
        var logs = await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().RequestLogs.Where(l => l.Action == module).Select(l => l.RawData).ToListAsync();
        // For each log, takes the candidate numbers it contains, in candidate order, and requires
        // that list to equal expected exactly. Example: numbers [a, b, c] with expected [a, b]
        // match a log holding a and b, but not one that also holds c.
        return logs.Any(l => numbers.Where(l.Contains).SequenceEqual(expected));
    });

    /// <summary>
    /// AES-CBC with a fresh random IV and the default PKCS7 padding. The result is Base64 of the
    /// 16-byte IV followed by the ciphertext.
    /// </summary>
    private static string Encrypt(string text)
    {
        using var aes = Aes.Create();
        aes.Key = Convert.FromBase64String(Environment.GetEnvironmentVariable("VALDARIA_ENCRYPTION_KEY")!);
        return Convert.ToBase64String([.. aes.IV, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV)]);
    }

    [Fact]
    public async Task D365Consumer_DropsStoredInvoices_StopsUnpaid_PublishesTheNewOnesPaid()
    {
        var (code, _) = await SeedAsync();
        var subscription = Guid.NewGuid().ToString();
        // Two subscription ids that match no scenario: one is sent with a "deleted" notice and one
        // with a "created" notice.
        var unknown = new[] { Guid.NewGuid().ToString(), Guid.NewGuid().ToString() };
        // The notices carry the encrypted client state, while the scenario row below stores the
        // plain text "state-" plus the subscription id.
        var state = Encrypt("state-" + subscription);
        // Three 12-character invoice numbers, e.g. "D1a2b3c4d5e6". The third is stored below as an
        // existing job task detail, so only the first two count as new.
        var numbers = Enumerable.Range(1, 3).Select(n => $"D{Guid.NewGuid():N}"[..12]).ToArray();
        await AddAsync(new D365IntegrationScenario { SubscriptionId = subscription, ClientState = "state-" + subscription, ClientId = "bc-client", ClientSecret = "secret",
                CompanyCode = code, CompanyProfileCode = code + "0001", DocumentType = "388", InvoiceStatus = "Open" },
            new JobTaskDetail { EtaxNo = Guid.NewGuid().ToString(), DocumentNo = numbers[2], DocumentType = "388", CompanyCode = code, ProductCode = "P1", DateCreated = DateTime.Now, DateDocument = DateTime.Now });
        // The invoice number sits inside the resource path, e.g.
        // api/v2.0/companies(c1)/salesInvoices(D1a2b3c4d5e6).
        D365EventMetadata Notice(string id, string number, string change) => new() { SubscriptionId = id, ClientState = state, ChangeType = change, Resource = $"api/v2.0/companies(c1)/salesInvoices({number})" };
        var notices = numbers.Select(n => Notice(subscription, n, "updated")).Append(Notice(unknown[0], "X1", "deleted")).Append(Notice(unknown[1], "X2", "created")).ToList();

        // The same batch is handled twice: unpaid first, which must log the payment failure for
        // this company, then paid, which must publish the import.
        await HandleAsync(new D365ConsumerEvent(new D365EventConsumeModel { Value = notices }), paid: false);
        await HandleAsync(new D365ConsumerEvent(new D365EventConsumeModel { Value = notices }), paid: true);

        Assert.Contains(Logged, l => l.Contains($"message=Event skipped from payment failure - {code}"));
        Assert.Contains(Logged, l => l.Contains($"subscriptionId: {unknown[1]} - Active scenario is not found"));
        // The "deleted" notice for an unknown subscription must leave no log line naming it,
        // unlike the "created" one.
        Assert.DoesNotContain(Logged, l => l.Contains($"subscriptionId: {unknown[0]}"));
        Assert.True(await ImportedAsync("ImportD365", numbers, numbers[0], numbers[1]));
    }

    [Fact]
    public async Task FlowAccountConsumer_KeepsApprovedInvoices_SkipsShortProfileCodes_PublishesPaid()
    {
        var (code, _) = await SeedAsync();
        var clientId = Guid.NewGuid().ToString("N");
        // A five-character profile code is expected to be logged as an invalid company profile
        // code.
        var shortCode = code[..5];
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
            // All FlowAccount settings and any page-size row are removed, so this run sees only
            // the two settings added below for hour 6.
            await db.FlowAccountIntegrationSettings.ExecuteDeleteAsync();
            await db.Configurations.Where(c => c.Id == ConfigType.FlowAccountConsumerEvent_PageSize).ExecuteDeleteAsync();
        }

        // A page size of 2.
        await AddAsync(new Configuration { Id = ConfigType.FlowAccountConsumerEvent_PageSize, Value = "2" },
            new FlowAccountIntegrationSetting { CompanyProfileCode = code + "0001", Hour = 6, ClientId = clientId, ClientSecret = "secret", DocumentType = "388" },
            new FlowAccountIntegrationSetting { CompanyProfileCode = shortCode, Hour = 6, ClientId = "other", ClientSecret = "secret", DocumentType = "388" });
        // Serials are predicted from yesterday's date in Thai time and the client id's last six
        // characters. The import must contain the first two and not the third.
        var serials = Enumerable.Range(1, 3).Select(n => $"IV{ZonedDateTime.ZonedDateTimeHelper.Now.AddDays(-1):yyyyMMdd}-{clientId[^6..]}-{n}").ToArray();

        await HandleAsync(new FlowAccountConsumerEvent(6), paid: false);
        await HandleAsync(new FlowAccountConsumerEvent(6), paid: true);

        Assert.Contains(Logged, l => l.Contains($"message=Event skipped from payment failure - {code}"));
        Assert.Contains(Logged, l => l.Contains($"CompanyProfileId: {shortCode} - Invalid Company Profile Code"));
        Assert.True(await ImportedAsync("ImportFlowAccount", serials, serials[0], serials[1]));
    }

    [Fact]
    public async Task ShopeeConsumer_StopsUnpaid_PublishesTheOrderPaid()
    {
        var (code, profileId) = await SeedAsync();
        // A random positive shop id, so the setting found for it is this test's.
        var shopId = Random.Shared.NextInt64(1, long.MaxValue);
        // Each order is handled once. The unpaid one must be dropped, so only orders[1] may reach
        // the import.
        var orders = new[] { $"S{Guid.NewGuid():N}"[..14], $"S{Guid.NewGuid():N}"[..14] };
        await AddAsync(new ShopeeIntegrationSetting { ShopId = shopId, IsActive = true, ShopAccessToken = "shop-token", CompanyProfileId = profileId.ToString(), DocumentType = "388" });
        ShopeeOrderDocumentProcessEvent Order(string sn) => new(new ShopeeWebhookBase<ShopeeWebhookData> { ShopId = shopId, Data = new ShopeeWebhookData { OrderId = sn } });

        await HandleAsync(Order(orders[0]), paid: false);
        await HandleAsync(Order(orders[1]), paid: true);

        Assert.Contains(Logged, l => l.Contains($"message=Event skipped from payment failure - {code}"));
        Assert.True(await ImportedAsync("ImportShopee", orders, orders[1]));
    }

    [Fact]
    public async Task LazadaConsumer_PublishesTheOrder()
    {
        var (_, profileId) = await SeedAsync();
        var seller = Guid.NewGuid().ToString("N");
        var order = $"L{Guid.NewGuid():N}"[..14];
        await AddAsync(new LazadaIntegrationSetting { SellerId = seller, IsActive = true, AccessToken = "seller-token", CompanyProfileId = profileId.ToString(), DocumentType = "388" });

        // The event is handled unpaid here, yet the test still expects the order to be imported.
        await HandleAsync(new LazadaOrderDocumentProcessEvent(new LazadaOrderStatusWebhook { SellerId = seller, Data = new LazadaWebhookData { TradeOrderId = order } }), paid: false);

        Assert.True(await ImportedAsync("ImportLazada", [order], order));
    }

    /// <summary>
    /// Resolves the converter in its own scope, which is disposed once the returned task completes.
    /// </summary>
    private async Task<T> ConvertAsync<T>(Func<IConvertorService, Task<T>> convert)
    {
        using var scope = host.Services.CreateScope();
        return await convert(scope.ServiceProvider.GetRequiredService<IConvertorService>());
    }

    /// <summary>An invoice of another status is skipped, or takes the additional type; a person's tax id keeps 13 digits.</summary>
    [Theory]
    [InlineData("Paid", false, "Company", null, null, null)]
    [InlineData("Paid", true, "Person", "T03", "NIDN", "1234567890121")]
    public async Task D365Converter_AppliesTheScenarioStatusAndTheBuyerScheme(string status, bool additional, string type, string? typeCode, string? scheme, string? taxId)
    {
        // The scenario wants "Open" invoices while both cases send a "Paid" one.
        var (code, _) = await SeedAsync();
        var scenario = new D365IntegrationScenario { CompanyCode = code, CompanyProfileCode = code + "0001", DocumentType = "388", AdditionalDocumentType = "T03", InvoiceStatus = "Open", IsAdditionalCreate = additional };
        // A Person customer's 13-digit registration number is the tax id the second case expects,
        // unchanged.
        var invoice = new D365SalesInvoices { Id = "1", Number = "INV-1", Status = status, SalesInvoiceLines = [], Customer = new D365Customer { Type = type, TaxRegistrationNumber = "1234567890121", PostalCode = "10200" } };

        // SingleOrDefault and the null-conditional chain turn a skipped invoice into a null
        // document, so the first case expects nulls for all three values.
        var document = (await ConvertAsync(c => c.ConvertStandardModel(scenario, [invoice], default))).DeliveryModels.SingleOrDefault()?.Documents.Single();

        Assert.Equal((typeCode, scheme, taxId), (document?.Header.ExchangedDocument.TypeCode, document?.Header.BuyerTradeParty.TaxIdSchemeId, document?.Header.BuyerTradeParty.TaxId));
    }

    /// <summary>Rate -1 is sent as 0; a rate that is no integer keeps the incoming amounts.</summary>
    [Theory]
    [InlineData("-1", "0.00", "100.00", "0")]
    [InlineData("7.5", "9.99", "109.99", "7.5")]
    public async Task FlowAccountConverter_RecomputesTheLineTax(string vatRate, string tax, string total, string rate)
    {
        var (code, _) = await SeedAsync();
        // The contact's tax id and branch are expected to be joined, 1234567890121 plus 00001
        // giving 123456789012100001. With no address given, the buyer's first address line is
        // expected to be "-".
        var invoice = new FlowAccountTaxInvoice { DocumentSerial = "IV-1", ContactGroup = "3", ContactTaxId = "1234567890121", ContactBranch = "00001", ContactZipCode = "10200",
            Items = [new FlowAccountTaxInvoiceItem { Name = "A", VatRate = vatRate, Total = "100", TotalTax = "9.99", GrandTotal = "109.99" }] };

        // The trailing ! only silences nullability; Single then requires exactly one delivery
        // model holding one document.
        var document = (await ConvertAsync(c => c.ConvertStandardModel(new FlowAccountIntegrationSetting { CompanyProfileCode = code + "0001", DocumentType = "388" }, [invoice], default)))!.DeliveryModels.Single().Documents.Single();

        var line = document.Details.Single();
        // Rate -1: tax 0.00 and total 100 + 0 = 100.00, sent with rate 0. Rate 7.5: the given 9.99
        // and 109.99 are kept.
        Assert.Equal((tax, total, rate), (line.ApplicableTradeTax.CalculatedAmount, line.SpecifiedTradeSettlementMonetarySummation.NetIncludingTaxesLineTotalAmount, line.ApplicableTradeTax.CalculatedRate));
        Assert.Equal(("123456789012100001", "-"), (document.Header.BuyerTradeParty.TaxId, document.Header.BuyerTradeParty.AddressLine1));
    }

    /// <summary>Shopee prices include 7% VAT; the net is split from the line total, so the header adds up to the amount paid; the pay time is issued in Thai time.</summary>
    [Fact]
    public async Task ShopeeConverter_SplitsTheVatFromThePrice()
    {
        var (_, profileId) = await SeedAsync();
        // 00:30 on 31 January in Thai time is 17:30 on 30 January UTC. The issue date must still
        // come out as 31 January, which shows the conversion back to UTC+7.
        var paid = DateTimeOffset.Parse("2025-01-31T00:30:00+07:00").ToUnixTimeSeconds();
        // Three items at 100 give a VAT-inclusive line total of 300.
        var orders = new ShopeeGetOrderDetail { Response = new ShopeeOrderDetailResponse { OrderList = [new ShopeeOrder { OrderSn = "S1", PayTime = paid, ItemList = [new ShopeeOrderItem { ModelQuantityPurchased = 3, ModelDiscountedPrice = 100 }] }] } };

        var header = (await ConvertAsync(c => c.ConvertStandardModel(new ShopeeIntegrationSetting { CompanyProfileId = profileId.ToString(), DocumentType = "388" }, orders, null, default)))!
            .DeliveryModels.Single().Documents.Single().Header;

        var sums = header.SpecifiedTradeSettlementHeaderMonetarySummation;
        // 300 / 1.07 = 280.3738, rounded to a net of 280.37. The VAT is the remainder, 300 -
        // 280.37 = 19.63, so the header adds back up to 300.00.
        Assert.Equal(("280.37", "19.63", "300.00"), (sums.TaxBasisTotalAmount, sums.TaxTotalAmount, sums.GrandTotalAmount));
        Assert.Equal("2025-01-31T00:30:00", header.ExchangedDocument.IssueDateTime);
    }

    /// <summary>Lazada merges equal items, adds the shipping fee as a line and spreads a voucher over the VAT-inclusive total; the line nets add up to the header basis.</summary>
    [Theory]
    [InlineData("107.00", 2, "64", "200.00", "186.92", "13.08")]
    [InlineData("100.00", 3, null, "350.00", "327.10", "22.90")]
    public async Task LazadaConverter_AddsShippingAndSpreadsTheVoucher(string price, int count, string? voucher, string grand, string basis, string tax)
    {
        var (_, profileId) = await SeedAsync();
        // A null voucher is passed as is for the case with no voucher; the ! only silences the
        // nullability warning.
        var order = new LazadaOrder { OrderNumber = "L1", ShippingFee = "50.00", Voucher = voucher!, AddressShipping = new LazadaAddress { FirstName = "A", PostCode = "10200" } };
        // Enumerable.Repeat yields the same item object count times. The converter must fold these
        // into one line with quantity count, followed by the shipping line with quantity 1.
        var items = Enumerable.Repeat(new LazadaOrderItem { Sku = "S", Name = "Item", ItemPrice = price }, count).ToList();

        var document = (await ConvertAsync(c => c.ConvertStandardModel(new LazadaIntegrationSetting { CompanyProfileId = profileId.ToString(), DocumentType = "388" }, order, items,
            [new LazadaTransactionDetail { OrderNo = "L1", FeeType = "7", Amount = "50.00" }])))!.DeliveryModels.Single().Documents.Single();

        var header = document.Header.SpecifiedTradeSettlementHeaderMonetarySummation;
        Assert.Equal([count.ToString(), "1"], document.Details.Select(d => d.IncludedSupplyChainTradeLineItem.BilledQuantity));
        Assert.Equal((grand, basis, tax), (header.GrandTotalAmount, header.TaxBasisTotalAmount, header.TaxTotalAmount));
        // The line nets, summed and formatted to two places, must equal the header basis, so
        // rounding leaves no cent over.
        Assert.Equal(basis, document.Details.Sum(d => decimal.Parse(d.SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount)).ToString("F2"));
    }

    /// <summary>
    /// Records only what passes through WriteLine(string); other Write overloads fall to the base
    /// TextWriter and are neither queued nor forwarded.
    /// </summary>
    private sealed class Tee(TextWriter inner) : TextWriter
    {
        public override Encoding Encoding => inner.Encoding;
        public override void WriteLine(string? value)
        {
            Logged.Enqueue(value ?? "");
            inner.WriteLine(value);
        }
    }
}
