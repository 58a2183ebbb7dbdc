/*
 * Tests the generator context, XML signing and re-signing, XML generation and schema validation
 * against the shared host. SeedAsync adds a fresh company with one profile, a product P1 flagged
 * for signing and job processing, a template token equal to the company code, a job task, and a
 * DocSignEndpoint setting if none exists. ImportFor builds the smallest import model that names
 * that company and token. SignedBy parses signed XML and returns the subject of the certificate
 * that verifies it. The re-sign tests bind a temporary RabbitMQ queue to the exchange to catch the
 * upload event the handler publishes.
 */
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using EventBus.Abstractions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using RabbitMQ.Client;
using Solrabex.Hsm.Core;
using Solrabex.Hsm.Core.Interfaces;
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.Models;
using valdaRia.Core.Generator.Services;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class GeneratorContextSignXmlTests(HostFixture host)
{
    /// <summary>
    /// A small unsigned invoice used as input for signing and generation.
    /// </summary>
    private const string Invoice = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Invoice xmlns=\"urn:valdaria:etax\"><ID>INV-1</ID><GrandTotal>107</GrandTotal></Invoice>";

    private IConfiguration Configuration => host.Services.GetRequiredService<IConfiguration>();

    /// <summary>A company with one profile and a job task, its signing product and its template token (named by the returned code).</summary>
    private async Task<string> SeedAsync(bool isDocOne = false)
    {
        // The code doubles as eTax number, template token and job task number.
        var code = $"C{Guid.NewGuid():N}";
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        var company = new Company { CompanyCode = code, GuId = Guid.NewGuid(), Hsmslot = 2, OutputPath = Path.GetTempPath(), IsDocOne = isDocOne, CustomerCode = "CUST" };
        db.Companies.Add(company);
        // The profile's code is the company code plus "01", and its branch number is the code's
        // last five characters. TenantId ties it to the company's GuId.
        db.CompanyProfiles.Add(new CompanyProfile { CompanyCode = code + "01", CompanyName = code, TaxId = "0105551234567", BranchNo = code[^5..], TenantId = company.GuId });
        // Both working flags are combined into one int.
        db.Products.Add(new Product { CompanyCode = code, ProductCode = "P1", TemplateNo = "T1", WorkingFlag = (int)(Workings.ApplyDigitalSignature | Workings.ProcessJobTask) });
        db.TemplateTokens.Add(new TemplateToken { Token = code, CompanyCode = code, ProductCode = "P1", TemplateNo = "T1" });
        db.JobTasks.Add(new JobTask { EtaxNo = code, CompanyCode = code, ProductCode = "P1", CountFile = 1, DateCreated = new DateTime(2026, 1, 1) });
        // The setting is shared by every test on this database, so it is added only when missing.
        if (await db.Configurations.FindAsync(ConfigType.DocSignEndpoint) == null)
        {
            db.Configurations.Add(new Configuration { Id = ConfigType.DocSignEndpoint, Value = "hsm://slot/{{HSMSlot}}" });
        }

        await db.SaveChangesAsync();
        return code;
    }

    /// <summary>
    /// One delivery with one document, INV-1, whose seller tax id matches the seeded profile.
    /// </summary>
    private static DataImportModel ImportFor(string code, string token) => new()
    {
        DeliveryModels = [new DeliveryModel
        {
            eTaxNo = code,
            DeliveryInfo = new DeliveryInfo { TemplateToken = token, CompanyCode = code },
            Documents = [new Document { Header = new Header { ExchangedDocument = new HExchangedDocument { Id = "INV-1" }, SellerTradeParty = new HSellerTradeParty { TaxId = "0105551234567" } } }],
        }],
    };

    /// <summary>The subject of the one certificate whose signature checks, or null when the document holds other than one signature.</summary>
    private static string? SignedBy(byte[] xml)
    {
        // PreserveWhitespace keeps the document exactly as signed; dropping it changes what the
        // digest covers and CheckSignature fails.
        var document = new XmlDocument { PreserveWhitespace = true };
        // Strips a leading byte order mark that GetString leaves in the string.
        document.LoadXml(Encoding.UTF8.GetString(xml).TrimStart('\uFEFF'));
        var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
        var signedXml = new SignedXml(document);
        signedXml.LoadXml((XmlElement)signatures[0]!);
        // Single throws unless the key info holds exactly one X509 entry with one certificate.
        var certificate = signedXml.KeyInfo.OfType<KeyInfoX509Data>().Single().Certificates!.Cast<X509Certificate2>().Single();
        // Passing true checks the signature only, without validating the certificate chain.
        return signatures.Count == 1 && signedXml.CheckSignature(certificate, true) ? certificate.Subject : null;
    }

    [Fact]
    public async Task InitAsync_ForAStoredToken_LoadsCompanyProductProfilesAndSigners()
    {
        var code = await SeedAsync();
        using var scope = host.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<IGeneratorContext>();
        await context.InitAsync(ImportFor(code, code));

        Assert.True(context.Initialized);
        Assert.Equal((code, "P1", 1), (context.Company.CompanyCode, context.Product.ProductCode, context.CompanyProfiles.Count));
        // Signs with the company's customer code; the result must verify under the signing
        // certificate.
        Assert.Equal("CN=valdaRia e-Tax signing", SignedBy(await context.XmlSigner.SignAsync("CUST", Encoding.UTF8.GetBytes(Invoice))));

        // The other overload takes it all from the model of a loaded context.
        var copy = host.Services.CreateScope().ServiceProvider.GetRequiredService<IGeneratorContext>();
        // Built from the first context's model rather than from an import.
        await copy.InitAsync(new GeneratorContextModel(context));
        // Assert.Same shows the product object is the very one the first context holds, not a
        // fresh load.
        Assert.Same(context.Product, copy.Product);
        Assert.NotNull(copy.PdfSigner);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task InitNoPgpKeyPairAsync_ReservesDocOneIds_OrNamesAnUnknownToken(bool storedToken)
    {
        var code = await SeedAsync(isDocOne: true);
        var token = storedToken ? code : "unknown-" + code;
        using var scope = host.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<IGeneratorContext>();

        // A company marked IsDocOne, so a DocOne task id is requested.
        var result = await context.InitNoPgpKeyPairAsync(code, "G1", ImportFor(code, token));

        Assert.Equal(storedToken ? null : $"TemplateNotFoundInDatabase Template not found with token {token}", result.Message);
        // The null-conditional comparison is false when no result was stored, so an unknown token
        // needs either no result or a task id of 0 or below.
        Assert.Equal(storedToken, context.DocOneRequestDocOneIdResult?.TaskId > 0);
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public async Task ResignXmlAndUpload_ReplacesTheOldSignature_AndPublishesTheUpload(bool fromObjectStore, bool multiLine)
    {
        var code = await SeedAsync();
        var oldKey = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["Hsm:CertificateLabel"] = "old key" }).Build().GetSection("Hsm");
        // A separate signer, with the certificate label "old key" and slot 1, produces a signature
        // the handler must replace.
        var oldSigned = await new ServiceCollection().AddHsmCore(oldKey).BuildServiceProvider().GetRequiredService<IXmlDocumentSigner>().SignAsync(Encoding.UTF8.GetBytes(Invoice), 1, "old key");
        if (multiLine)
        {
            // The newline goes after SignedInfo, outside what the signature covers, so the old
            // signature still verifies, as the next line checks.
            oldSigned = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(oldSigned).Replace("</ds:SignedInfo>", "</ds:SignedInfo>\n"));
        }
        Assert.Equal("CN=old key", SignedBy(oldSigned));
        var path = Path.Combine(Path.GetTempPath(), code + ".xml");
        // Where the handler is expected to place the file when it comes from the object store:
        // storage root/code/xml/code/INV-1.xml.
        var stored = Path.Combine(Path.GetFullPath(Configuration["Storage:RootPath"] ?? "storage"), code, "xml", code, "INV-1.xml");
        if (fromObjectStore)
        {
            // In this case nothing is written at the local path, so the handler has to fetch the
            // object.
            using var client = host.Services.GetRequiredService<IHttpClientFactory>().CreateClient("CloudFlareClient");
            (await client.PutAsync($"objects/{code}/xml/{code}/INV-1.xml", new ByteArrayContent(oldSigned))).EnsureSuccessStatusCode();
        }
        else
        {
            await File.WriteAllBytesAsync(path, oldSigned);
        }

        var connection = await new ConnectionFactory { Uri = new Uri(Configuration["EventBus:Connection"]!) }.CreateConnectionAsync();
        await using var channel = await connection.CreateChannelAsync();
        // QueueDeclareAsync with no arguments declares a server-named, exclusive, auto-delete
        // queue.
        var queue = (await channel.QueueDeclareAsync()).QueueName;
        // Bound before the handler runs so the upload message cannot be missed.
        await channel.QueueBindAsync(queue, Configuration["EventBus:ExchangeName"]!, "UploadEbXmlIntegrationEvent");

        await host.Services.CreateScope().ServiceProvider.GetRequiredService<IIntegrationEventHandler<ResignXmlAndUploadEvent>>()
            .Handle(new ResignXmlAndUploadEvent { ETaxNo = code, DocumentNo = "INV-1", CompanyCode = code, XmlPath = path });

        // The new signature is read from the stored path or from the local file, depending on
        // where the old one came from.
        Assert.Equal("CN=valdaRia e-Tax signing", SignedBy(await File.ReadAllBytesAsync(fromObjectStore ? stored : path)));
        // BasicGetAsync acknowledges on fetch; polling continues until a message body mentions the
        // company code.
        Assert.True(await HostFixture.EventuallyAsync(async () => await channel.BasicGetAsync(queue, true) is { } message && Encoding.UTF8.GetString(message.Body.Span).Contains(code)));
        await connection.DisposeAsync();
    }

    [Fact]
    public async Task ResignXmlAndUpload_ALocalFileThatCannotBeWritten_FailsBeforeTheUpload()
    {
        var code = await SeedAsync();
        // Written unsigned; the handler fails before it gets to sign and upload.
        var path = Path.Combine(Path.GetTempPath(), code + ".xml");
        await File.WriteAllTextAsync(path, Invoice);
        // The immutable flag keeps even root from writing the file.
        await Process.Start("chattr", ["+i", path]).WaitForExitAsync();
        var handler = host.Services.CreateScope().ServiceProvider.GetRequiredService<IIntegrationEventHandler<ResignXmlAndUploadEvent>>();

        try
        {
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => handler.Handle(new ResignXmlAndUploadEvent { ETaxNo = code, DocumentNo = "INV-1", CompanyCode = code, XmlPath = path }));
        }
        finally
        {
            // Cleared in finally, so the file can be changed or removed afterwards even if the
            // assertion fails.
            await Process.Start("chattr", ["-i", path]).WaitForExitAsync();
        }
    }

    [Fact]
    public async Task GenerateXml_ReturnsTheXmlServiceResult()
    {
        var xmlService = host.Services.CreateScope().ServiceProvider.GetRequiredService<IXmlService>();

        // The unsigned invoice bytes go with the minimal model.
        var result = await xmlService.GenerateXml(ImportFor("C1", "T1"), Encoding.UTF8.GetBytes(Invoice));
        Assert.True(result.IsSuccess, result.ErrorMessage);
    }

    [Fact]
    public async Task ReGenerateXml_ByModelAndByNumbers_ReturnsTheXmlServiceResult()
    {
        var xmlService = host.Services.CreateScope().ServiceProvider.GetRequiredService<IXmlService>();

        Assert.True((await xmlService.ReGenerateXml(ImportFor("C1", "T1"))).IsSuccess);
        // Regeneration looked up by eTax number and document number instead of a model.
        Assert.True((await xmlService.ReGenerateXml("E1", "INV-1")).IsSuccess);
    }

    private string Doc(string id, string total)
    {
        // Resolving "." drops the last path segment, so a URI ending in /schemas/list gives the
        // one ending in /schemas/, where the rules and XSD files sit.
        var schemas = new Uri(new Uri(Configuration["XmlSchemaValidation:KnownSchemasUri"]!), ".");
        return $"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<?xml-model href=\"{schemas}etax-rules.sch\"?>\n" +
            $"<Invoice xmlns=\"urn:valdaria:etax\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xsi:schemaLocation=\"urn:valdaria:etax {schemas}etax-invoice.xsd\"><ID>{id}</ID><GrandTotal>{total}</GrandTotal></Invoice>";
    }

    [Fact]
    public async Task SchemaValidatesAsync_ReturnsTheSchematronMessages()
    {
        var generator = host.Services.CreateScope().ServiceProvider.GetRequiredService<IXmlGenerator>();

        // Errors come back keyed by the name given in the dictionary; an empty ID triggers the
        // rule.
        var errors = await generator.SchemaValidatesAsync(new() { ["doc"] = new StringBuilder(Doc("", "107")) });

        Assert.Equal("[E-001] The invoice has no ID.", errors.GetValueOrDefault("doc"));
    }

    [Fact]
    public async Task PreloadSchemasAsync_ReadsTheKnownSchemas_AndValidateAsyncReportsSchemaErrors()
    {
        var validation = host.Services.CreateScope().ServiceProvider.GetRequiredService<IXmlSchemaValidationService>();

        await validation.PreloadSchemasAsync();
        // "many" is not a number, so validating against the preloaded schemas reports an error
        // that names GrandTotal.
        Assert.Contains("GrandTotal", await validation.ValidateAsync(Doc("INV-1", "many")));
    }
}
