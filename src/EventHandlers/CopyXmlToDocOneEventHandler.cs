/*
 * Copies a generated XML file into a DocOne folder and records it by sending a command that is
 * retried. The issue date string is parsed to build PathDocOne/CompanyCode/yyyyMMdd/XML, and that
 * folder is created when it does not exist. The file at PathOutputXml is copied there under
 * XmlFilename. An encryption event may then be published, the copy's size is read, and
 * ProcessTaskDocOneCommand is sent through the mediator.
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
    public class CopyXmlToDocOneEventHandler : IIntegrationEventHandler<CopyXmlToDocOneEvent>
    {
        private readonly IMediatorHandler mediator;
        private readonly IEventBus eventBus;
        private readonly IFileService fileService;
        public CopyXmlToDocOneEventHandler(IMediatorHandler mediator, IEventBus eventBus, IFileService fileService)
        {
            this.mediator = mediator;
            this.eventBus = eventBus;
            this.fileService = fileService;
        }

        public async Task Handle(CopyXmlToDocOneEvent @event)
        {
            // ParseExact accepts only "yyyy-MM-ddTHH:mm:ss". Any other format throws before a
            // folder is created or a file is copied.
            var issueDateTime = System.DateTime.ParseExact(@event.IssueDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfoHelper.CultureInfoEN);
            var dateCycle = issueDateTime.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN);
            var pathDocOneXML = Path.Combine(@event.PathDocOne, @event.CompanyCode, dateCycle, "XML");
            // GetFullPath is skipped for UNC paths. Local or relative roots become absolute
            // against the current directory.
            if(!valdaRia.Domain.Core.StringUtils.StringExtensions.IsUncPath(pathDocOneXML))
            {
                pathDocOneXML = Path.GetFullPath(pathDocOneXML);
            }
            if (!await fileService.ExistsAsync(pathDocOneXML))
            {
                await fileService.CreateDirectoryAsync(pathDocOneXML);
            }

            // The destination name comes from XmlFilename, not from PathOutputXml, so the two can
            // differ.
            var pathDocOneFile = Path.Combine(pathDocOneXML, @event.XmlFilename);
            await fileService.CopyAsync(@event.PathOutputXml, pathDocOneFile, true, false);

            // This is the same feature flag the PDF handler checks. When it is set, the event
            // names the copied XML in DocOne.
            if (@event.EnabledFeatures.HasFlag(valdaRia.Domain.Core.Enums.EnabledFeatures.SendPdfDataInformationToDocone))
            {
                await eventBus.PublishAsync(new PerformDataEncryptionEvent(pathDocOneFile));
            }            
            var fileSize = fileService.GetFileSize(pathDocOneFile);
            // A SqlException or a false result triggers a retry, up to 5 retries with waits of 2,
            // 4, 6, 8 and 10 seconds. A final false result is dropped, and a final SqlException
            // escapes the handler.
            var policy = Policy.Handle<SqlException>().OrResult<bool>(r => r == false)
                .WaitAndRetryAsync(5, time => TimeSpan.FromSeconds(2 * time));
            // A null DocOneId sends DocId 0, and a null DateCycle is replaced by today's date.
            // FileName is XmlFilename, and Id3 is the copied file's size as a string.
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
                FileName = @event.XmlFilename,
                AbsolutePath = pathDocOneFile
            })));
        }
    }
}
