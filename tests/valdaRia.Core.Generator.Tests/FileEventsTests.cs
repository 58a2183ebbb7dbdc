/*
 * Tests the file-handling event handlers and FileService against the shared host. Some tests
 * publish on the real bus and poll for the effect with HostFixture.EventuallyAsync. Others resolve
 * a handler and call Handle directly, so its exceptions reach the test. Each test instance gets
 * its own temporary directory, and NewFile fills it with files of unique content. The HTTP-backed
 * file service is picked by setting USE_IO_OVER_HTTP only while a service or handler is resolved,
 * then clearing it. PGP keys come from BouncyCastle, and Decrypt unwraps what the handler
 * encrypts.
 */
using EventBus.Abstractions;
using EventBus.Events;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using System.Text;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Services;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class FileEventsTests(HostFixture host)
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets a directory of its own.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("valdaria-files-").FullName;

    private IEventBus Bus => host.Services.GetRequiredService<IEventBus>();

    /// <summary>
    /// Parent folders are created first. The content holds the name and a new Guid, so no two files
    /// match and copies can be compared byte for byte.
    /// </summary>
    private string NewFile(string name, string folder = "")
    {
        var path = Path.Combine(dir, folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, $"{name} {Guid.NewGuid()}");
        return path;
    }

    [Theory]
    [InlineData("PDF")]
    [InlineData("XML")]
    public async Task CopyToDocOne_CopiesRecordsTheFileAndArchivesIt(string kind)
    {
        // A Guid-based company code keeps folders and DocOne records apart between runs.
        var company = $"C{Guid.NewGuid():N}";
        var name = $"INV-1.{kind.ToLower()}";
        var source = NewFile(name, "out");
        // Both events carry the issue date in ISO form, the temporary directory as base path, the
        // source file and the feature flag; their other arguments differ in order and number.
        IntegrationEvent @event = kind == "PDF"
            ? new CopyPdfToDocOneEvent("2024-03-05T10:20:00", dir, "E1", company, null, "388", null, source, null, EnabledFeatures.SendPdfDataInformationToDocone)
            : new CopyXmlToDocOneEvent("2024-03-05T10:20:00", dir, source, "E1", name, company, "P1", "388", "Buyer", null, EnabledFeatures.SendPdfDataInformationToDocone);
        // The handler runs on the consumer, not in this call, hence the polling below.
        await Bus.PublishAsync(@event, waitForConfirm: true);

        // The copy goes to dir/company/yyyyMMdd of the issue date/kind/name; 2024-03-05 gives
        // 20240305.
        var copy = Path.Combine(dir, company, "20240305", kind, name);
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // The record must match path, customer code and file name together.
        Assert.True(await HostFixture.EventuallyAsync(() => db.DocOneFiles.AnyAsync(f => f.AbsolutePath == copy && f.CustomerCode == company && f.FileName == name)));
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(copy));
        // SimpleDecryptAsync is called on the concrete FileService.
        var fileService = (FileService)scope.ServiceProvider.GetRequiredService<IFileService>();
        // The archive is written by a queued event; one still being written fails to decompress.
        Assert.True(await HostFixture.EventuallyAsync(async () => (await fileService.SimpleDecryptAsync(copy + ".etg").ContinueWith(t => t.IsCompletedSuccessfully ? t.Result : null))?.ToArray().SequenceEqual(File.ReadAllBytes(source)) == true));
    }

    [Fact]
    public async Task CopyToDocOne_IssueDateInAnotherFormat_FailsBeforeAnyCopy()
    {
        var company = $"C{Guid.NewGuid():N}";
        using var scope = host.Services.CreateScope();
        // Resolved and called directly so the FormatException reaches the test rather than the
        // consumer.
        var handler = scope.ServiceProvider.GetRequiredService<IIntegrationEventHandler<CopyPdfToDocOneEvent>>();

        // "05/03/2024 10:20" is not the ISO form the other tests use.
        await Assert.ThrowsAsync<FormatException>(() => handler.Handle(new CopyPdfToDocOneEvent("05/03/2024 10:20", dir, "E1", company, "P1", "388", "Buyer", NewFile("a.pdf"))));
        // No company folder exists afterwards, so the date is parsed before anything is copied.
        Assert.False(Directory.Exists(Path.Combine(dir, company)));
    }

    [Fact]
    public async Task FixMissingDocOneFile_RepublishesBothCopies_AndAnswersFalseForAnUnknownDocument()
    {
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // Reuses the configured DocOne root if there is one; otherwise one under the temp folder
        // is added and saved with the seed below.
        var pathDocOne = await db.Configurations.Where(c => c.Id == ConfigType.DocOne).Select(c => c.Value).FirstOrDefaultAsync();
        if (pathDocOne == null)
        {
            db.Configurations.Add(new Configuration { Id = ConfigType.DocOne, Value = pathDocOne = Path.Combine(Path.GetTempPath(), "valdaria-docone") });
        }
        var code = Guid.NewGuid().ToString("N");
        var created = new DateTime(2024, 3, 5, 9, 0, 0);
        // The PDF sits under temp/20240305/PDF, the same date as the task's creation and document
        // dates.
        var pdf = NewFile($"INV-{code}.pdf", Path.Combine("temp", "20240305", "PDF"));
        var xml = NewFile($"INV-{code}.xml", "xml");
        db.Companies.Add(new Company { CompanyCode = $"C{code}", BasePath = dir });
        // The job task detail links eTax number, document number and company, and gives the XML
        // path; its document number also names the PDF.
        db.JobTaskDetails.Add(new JobTaskDetail { EtaxNo = $"E{code}", DocumentNo = $"INV-{code}", CompanyCode = $"C{code}", ProductCode = "P1", DocumentType = "388", BuyerName = "Buyer", DateDocument = created, DateCreated = created, Xmlpath = xml });
        await db.SaveChangesAsync();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

        // A known document answers true; the same eTax number with an unknown document number
        // answers false.
        Assert.True(await mediator.Send(new FixMissingDocOneFileCommand { ETaxNo = $"E{code}", DocumentNo = $"INV-{code}" }));
        Assert.False(await mediator.Send(new FixMissingDocOneFileCommand { ETaxNo = $"E{code}", DocumentNo = "unknown" }));
        var archive = Path.Combine(pathDocOne, $"C{code}", "20240305");
        // Both copies are published events, so the test polls for them under DocOne
        // root/company/20240305/PDF and XML.
        Assert.True(await HostFixture.EventuallyAsync(() => Task.FromResult(File.Exists(Path.Combine(archive, "PDF", Path.GetFileName(pdf))) && File.Exists(Path.Combine(archive, "XML", Path.GetFileName(xml))))));
    }

    [Fact]
    public async Task DeleteFile_DeletesAFile_AndIgnoresAMissingOne()
    {
        var file = NewFile("gone.txt");
        // Published, so the delete happens on the consumer; the test polls until the file is gone.
        await Bus.PublishAsync(new DeleteFileEvent(file), waitForConfirm: true);
        Assert.True(await HostFixture.EventuallyAsync(() => Task.FromResult(!File.Exists(file))));

        using var scope = host.Services.CreateScope();
        // The file is gone by now; this direct call must finish without throwing.
        await scope.ServiceProvider.GetRequiredService<IIntegrationEventHandler<DeleteFileEvent>>().Handle(new DeleteFileEvent(file));
    }

    [Fact]
    public async Task CopyFile_CopiesAFilePlainly()
    {
        var source = NewFile("plain.txt");
        // The copies folder does not exist yet, so the handler must create it as well.
        var destination = Path.Combine(dir, "copies", "plain.txt");
        // With no company, base path or key pair, the copy is a plain one.
        await Bus.PublishAsync(new CopyFileEvent(source, destination, null, null, null), waitForConfirm: true);

        Assert.True(await HostFixture.EventuallyAsync(() => Task.FromResult(File.Exists(destination) && File.ReadAllText(destination) == File.ReadAllText(source))));
    }

    /// <summary>
    /// With a company key pair the copy is PGP-encrypted to the key's extension; over HTTP the
    /// file goes through the TOne file API stand-in.
    /// </summary>
    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public async Task CopyFile_OnDiskOrOverTheFileApi_PlainOrPgpEncryptedForTheCompanyKey(bool overHttp, bool withKeyPair)
    {
        var generator = new RsaKeyPairGenerator();
        // RSA with public exponent 65537, a 1024-bit modulus and prime certainty 12.
        generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), new SecureRandom(), 1024, 12));
        var keys = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, generator.GenerateKeyPair(), DateTime.UtcNow);
        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        // Only the encoded public key is stored; the private key stays in the test for Decrypt.
        var keyPair = new KeyPair { FileExtension = ".pgp", EncryptionKey = keys.PublicKey.GetEncoded(), IsActive = true };
        db.KeyPairs.Add(keyPair);
        await db.SaveChangesAsync();
        // Saved after the key pair, whose generated Id the company refers to.
        var company = new Company { CompanyCode = $"C{Guid.NewGuid():N}", KeyPairId = keyPair.Id };
        db.Companies.Add(company);
        await db.SaveChangesAsync();
        var source = NewFile("secret.txt");
        var destination = Path.Combine(dir, "copies", "secret.txt");

        // The variable is read while the handler is resolved, so it is set only for that call.
        // Null removes it again.
        Environment.SetEnvironmentVariable("USE_IO_OVER_HTTP", overHttp ? "true" : null);
        var handler = scope.ServiceProvider.GetRequiredService<IIntegrationEventHandler<CopyFileEvent>>();
        Environment.SetEnvironmentVariable("USE_IO_OVER_HTTP", null);
        // The key pair id is passed only for the encrypted case; the encrypted output lands at the
        // destination plus ".pgp".
        await handler.Handle(new CopyFileEvent(source, destination, company.CompanyCode, dir, withKeyPair ? keyPair.Id : null));

        Assert.Equal(File.ReadAllBytes(source), withKeyPair ? Decrypt(destination + ".pgp", keys.PrivateKey) : File.ReadAllBytes(destination));
    }

    [Fact]
    public async Task FileApi_AnErrorStatus_FailsTheWriteAndTheRead()
    {
        Environment.SetEnvironmentVariable("USE_IO_OVER_HTTP", "true");
        // Resolved while USE_IO_OVER_HTTP is set, so this service goes through the file API.
        var fileService = host.Services.CreateScope().ServiceProvider.GetRequiredService<IFileService>();
        Environment.SetEnvironmentVariable("USE_IO_OVER_HTTP", null);
        // The folder does not exist. The file API answers with an error status, and both write and
        // read throw HttpRequestException.
        var missing = Path.Combine(dir, "missing", "a.txt");

        await Assert.ThrowsAsync<HttpRequestException>(() => fileService.WriteAllBytesAsync(missing, [1]));
        await Assert.ThrowsAsync<HttpRequestException>(() => fileService.ReadAllTextAsync(missing));
    }

    [Fact]
    public async Task FileService_AppendsLinesInTheGivenEncoding_AndFailsADecompressionWithAWrongPassword()
    {
        var fileService = (FileService)host.Services.CreateScope().ServiceProvider.GetRequiredService<IFileService>();
        var file = Path.Combine(dir, "lines.txt");

        // In Latin-1 "é" is one byte, where UTF-8 would use two, so comparing bytes checks that
        // the given encoding was used.
        await fileService.AppendAllLinesAsync(file, ["café"], Encoding.Latin1);
        Assert.Equal(Encoding.Latin1.GetBytes("café" + Environment.NewLine), File.ReadAllBytes(file));

        // Writes the archive next to the file with ".etg" added.
        await fileService.SimpleEncryptAsync(file);
        await Assert.ThrowsAsync<InvalidDataException>(() => fileService.DecompressFileAsync(file + ".etg", "wrong"));
    }

    /// <summary>
    /// Expects public-key encrypted data, then a compressed packet, then a literal packet. Any
    /// other layering fails one of the casts.
    /// </summary>
    private static byte[] Decrypt(string file, PgpPrivateKey key)
    {
        // GetDecoderStream accepts both ASCII-armored and binary input.
        using var input = PgpUtilities.GetDecoderStream(File.OpenRead(file));
        var encrypted = (PgpEncryptedDataList)new PgpObjectFactory(input).NextPgpObject();
        // Only the first encrypted-data entry is tried with the given private key.
        var data = (PgpPublicKeyEncryptedData)encrypted[0];
        var compressed = (PgpCompressedData)new PgpObjectFactory(data.GetDataStream(key)).NextPgpObject();
        var literal = (PgpLiteralData)new PgpObjectFactory(compressed.GetDataStream()).NextPgpObject();
        using var plain = new MemoryStream();
        literal.GetInputStream().CopyTo(plain);
        return plain.ToArray();
    }
}
