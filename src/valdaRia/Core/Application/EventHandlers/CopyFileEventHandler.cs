/*
 * Handles a copy-file event in one of two ways. When the event names a key pair and a company
 * code, it loads the company and the active key pair's encryption key and file extension. It then
 * reads a PGP public key from those bytes, creates a storage provider for the company and output
 * path, and has the file service copy the file with that key. Otherwise it asks the file service
 * for a plain copy, passing true as the third argument.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using EventBus.Abstractions;
using Solrabex.Cryptography.PGP;
using Solrabex.Cryptography.PGP.Keys;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Microsoft.EntityFrameworkCore;

namespace valdaRia.Core.Application.EventHandlers;

public class CopyFileEventHandler : IIntegrationEventHandler<CopyFileEvent>
{
    private readonly IFileService fileService;
    private readonly IStorageProviderFactory storageProviderFactory;
    private readonly ValdaRiaDbContext dbContext;
    private readonly ICompanyRepository companyRepository;

    public CopyFileEventHandler(
        IFileService fileService,
        IStorageProviderFactory storageProviderFactory,
        ValdaRiaDbContext dbContext,
        ICompanyRepository companyRepository)
    {
        this.fileService = fileService;
        this.storageProviderFactory = storageProviderFactory;
        this.dbContext = dbContext;
        this.companyRepository = companyRepository;
    }

    public async Task Handle(CopyFileEvent @event)
    {
        if (@event.KeyPairId != null && !string.IsNullOrEmpty(@event.CompanyCode))
        {
            // The company is loaded first because the storage provider below is created for it.
            var company = await companyRepository.GetByCompanyCode(@event.CompanyCode!);

            // The projection loads only the key bytes and file extension; a missing or inactive
            // key pair yields null.
            var keyPair = await dbContext.KeyPairs
                .AsNoTracking()
                .Where(it => it.Id == @event.KeyPairId!.Value && it.IsActive == true)
                .Select(it => new KeyPair { EncryptionKey = it.EncryptionKey, FileExtension = it.FileExtension })
                .FirstOrDefaultAsync();

            // The stored key bytes are wrapped in a stream for the PGP key reader; the stream is
            // disposed when the method ends.
            await using var ms = new MemoryStream(keyPair!.EncryptionKey!);
            PgpPublicKey encryptKey = PgpEncryptionKeys.ReadPublicKey(ms);
            var outputStorageService = await storageProviderFactory.CreateStorageProviderAsync(company, @event.OutputPath);
            await fileService.CopyFileAsync(@event.SourcePath!, @event.DestinationPath, keyPair, encryptKey, outputStorageService);
        }
        else
            await fileService.CopyAsync(@event.SourcePath!, @event.DestinationPath, true);
    }
}
