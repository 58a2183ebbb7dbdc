/*
 * Re-sends one document's files to DocOne: it looks up the job task detail by e-tax number and
 * document number, rebuilds the local PDF path, and publishes copy events on the event bus. Handle
 * returns false only when no record matches; otherwise it publishes a PDF copy event, then an XML
 * copy event if the record has an XML path, and returns true. No file is copied here;
 * CopyPdfToDocOneEventHandler and CopyXmlToDocOneEventHandler, registered in
 * GeneratorBootStrapper, consume the events.
 */
using TKSLibrary;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Commands;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Core.Generator.Events;
using valdaRia.Domain.Core.Notifications;
using EventBus.Abstractions;
using MediatR;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System;
using valdaRia.Domain.Core.Models;
using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Core.Generator.CommandHandlers
{
    public class FixMissingDocOneFileCommandHandler : CommandHandler,
      IRequestHandler<FixMissingDocOneFileCommand, bool>
    {
        private readonly IJobTaskDetailRepository jobTaskDetailRepository;
        private readonly IConfigurationRepository configurationRepository;
        private readonly ICompanyRepository companyRepository;
        private readonly IEventBus eventBus;
        public FixMissingDocOneFileCommandHandler(
            IUnitOfWork uow,
            IMediatorHandler bus,
            IDomainNotificationHandler notifications,
            IJobTaskDetailRepository jobTaskDetailRepository,
            IConfigurationRepository configurationRepository,
            ICompanyRepository companyRepository,
            IEventBus eventBus
            ) : base(uow, bus, notifications)
        {
            this.jobTaskDetailRepository = jobTaskDetailRepository;
            this.configurationRepository = configurationRepository;
            this.companyRepository = companyRepository;
            this.eventBus = eventBus;
        }

        public async Task<bool> Handle(FixMissingDocOneFileCommand request, CancellationToken cancellationToken)
        {
            // The record is keyed by the pair of e-tax number and document number; a miss ends the
            // command with false before any event is published.
            var document = await jobTaskDetailRepository.GetByKey(request.ETaxNo, request.DocumentNo);
            if (document == null)
            {
                return false;
            }
            var docOneConfig = await configurationRepository.GetById(ConfigType.DocOne);
            var company = await companyRepository.GetByIdAsync<string>(document.CompanyCode);
            // The folder name is the creation date as eight digits, giving
            // BasePath/temp/yyyyMMdd/PDF. An explicit culture is passed so the name does not
            // follow the server's current culture.
            var tempFolder = Path.Combine(company.BasePath, "temp", document.DateCreated.ToString("yyyyMMdd", CultureInfoHelper.CultureInfoEN), "PDF");
            var fileName = document.DocumentNo;
            // The file name is the document number passed through ToSafeFileName plus .pdf. The
            // path is only built here and is not checked for existence before it is published.
            var pdfPathLocal = Path.Combine(tempFolder, StringFormatHelper.ToSafeFileName(fileName) + ".pdf");

            // The PDF event also carries the document date as a yyyy-MM-ddTHH:mm:ss string, the
            // DocOne configuration value, the company's enabled features and the stored
            // PdfDocOneFileId.
            await eventBus.PublishAsync(new CopyPdfToDocOneEvent(
                document.DateDocument.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfoHelper.CultureInfoEN),
                docOneConfig.Value,
                request.ETaxNo,
                document.CompanyCode,
                document.ProductCode,
                document.DocumentType,
                document.BuyerName,
                pdfPathLocal,
                document.DateCreated.Date,
                company.EnabledFeatures,
                document.PdfDocOneFileId));
            // A record without an XML path stops after the PDF event and still returns true.
            if (document.Xmlpath == null)
            {
                return true;
            }
            // The XML name sent with the event is the last segment of the stored path, and the
            // full stored path is passed as well.
            var xmlDocName = Path.GetFileName(document.Xmlpath);
            await eventBus.PublishAsync(new CopyXmlToDocOneEvent(
                document.DateDocument.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfoHelper.CultureInfoEN),
                docOneConfig.Value,
                document.Xmlpath,
                request.ETaxNo,
                xmlDocName,
                document.CompanyCode,
                document.ProductCode,
                document.DocumentType,
                document.BuyerName,
                document.DateCreated.Date,
                company.EnabledFeatures,
                document.XmlDocOneFileId));
            return true;
        }
    }
}
