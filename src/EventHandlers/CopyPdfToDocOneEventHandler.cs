/*
 * Copies a generated PDF into a DocOne folder and then records the copy with a retried command.
 * The flow is to parse the issue date, build the folder PathDocOne/CompanyCode/yyyyMMdd/PDF and
 * create it if it is missing, then copy the file under its source name. Next it can publish an
 * encryption event for the copied file, reads the copied file's size, and sends
 * ProcessTaskDocOneCommand through the mediator.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Generator.Events;
using valdaRia.Delivery.Domain.Commands.DocOne;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Bus;
using EventBus.Abstractions;
using Microsoft.Data.SqlClient;
using Polly;
using System;
using System.IO;
using System.Threading.Tasks;
using TKSLibrary;
using ZonedDateTime;

namespace valdaRia.Core.Generator.EventHandlers
{
    public class CopyPdfToDocOneEventHandler : IIntegrationEventHandler<CopyPdfToDocOneEvent>
    {
        private readonly IMediatorHandler mediator;
        private readonly IEventBus eventBus;
        private readonly IFileService fileService;
        public CopyPdfToDocOneEventHandler(IMediatorHandler mediator, IEventBus eventBus, IFileService fileService)
        {
            this.mediator = mediator;
            this.eventBus = eventBus;
            this.fileService = fileService;
        }

        public async Task Handle(CopyPdfToDocOneEvent @event)
        {
            // IssueDateTime must match "yyyy-MM-ddTHH:mm:ss" exactly. Otherwise ParseExact throws
            // and nothing is copied.
            var issueDateTime = System.DateTime.ParseExact(@event.IssueDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfoHelper.CultureInfoEN);
            var dateCycle = issueDateTime.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN);
            var pathDocOnePDF = Path.Combine(@event.PathDocOne, @event.CompanyCode, dateCycle, "PDF");
            // A UNC path is kept as it is. Any other path is made absolute with GetFullPath, so a
            // relative root resolves against the process's current directory.
            if(!valdaRia.Domain.Core.StringUtils.StringExtensions.IsUncPath(pathDocOnePDF))
            {
                 pathDocOnePDF = Path.GetFullPath(pathDocOnePDF);
            }
            if (!await fileService.ExistsAsync(pathDocOnePDF))
            {
                await fileService.CreateDirectoryAsync(pathDocOnePDF);
            }

            var pdfFileName = Path.GetFileName(@event.PdfPath);
            var pathDocOneFile = Path.Combine(pathDocOnePDF, pdfFileName);
            // The target name is the source's file name, so two PDFs with the same name for one
            // company and day go to the same target path.
            await fileService.CopyAsync(@event.PdfPath, pathDocOneFile, true, false);
            // The encryption event is raised only when the feature flag is set, and it carries the
            // DocOne copy's path, not the source path.
            if(@event.EnabledFeatures.HasFlag(valdaRia.Domain.Core.Enums.EnabledFeatures.SendPdfDataInformationToDocone))
            {
                await eventBus.PublishAsync(new PerformDataEncryptionEvent(pathDocOneFile));
            }
            
            var fileSize = fileService.GetFileSize(pathDocOneFile);
            // Retries when SendCommand throws SqlException or returns false. That allows up to 5
            // retries after the first try, waiting 2, 4, 6, 8 and 10 seconds. If the last try
            // still returns false, that result is ignored. If it throws SqlException, the
            // exception propagates.
            var policy = Policy.Handle<SqlException>().OrResult<bool>(r => r == false)
                .WaitAndRetryAsync(5, time => TimeSpan.FromSeconds(2 * time));
            // DocId becomes 0 when DocOneId is null, and DateCycle falls back to the current date.
            // Id1 sends the raw issue date string and Id3 sends the byte size as text.
            await policy.ExecuteAsync(() => mediator.SendCommand(new ProcessTaskDocOneCommand(@event.ETaxNo, new DocOneFile
            {
                DocId = (int)(@event.DocOneId ?? 0),
                CustomerCode = @event.CompanyCode,
                ProductCode = @event.ProductCode,
                DateCycle = @event.DateCycle ?? ZonedDateTimeHelper.Now.Date,
                Id1 = @event.IssueDateTime,
                Id2 = @event.TypeCode,
                Id3 = fileSize.ToString(),
                AccountName = @event.BuyerTradePartyName,
                FileName = pdfFileName,
                AbsolutePath = pathDocOneFile
            })));
        }
    }
}
