/*
 * Re-signs an e-tax XML document and queues its upload. The XML is read from the event's local
 * path; if that read throws, the file is fetched through the cloud file service, decoded as UTF-8
 * and cut to its first tag when it starts with "?". Existing ds:Signature blocks are stripped, a
 * signer is built from the configured certificate with the company's HSM slot filled in, and
 * signing runs under a retry policy. The result is written back locally, also to cloud storage
 * when the XML came from there, and an UploadEbXmlIntegrationEvent is published.
 */
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Generator.Services;
using valdaRia.Delivery.Domain.IntegrationEvents;
using EventBus.Abstractions;
using valdaRia.Domain.Core.Interfaces;
using Microsoft.Extensions.Logging;
using Polly;
using System.Text.RegularExpressions;
using valdaRia.Core.Domain.Events;
using Exceptionless;

namespace valdaRia.Core.Generator.EventHandlers
{
    public class ResignXmlAndUploadEventHandler : IIntegrationEventHandler<ResignXmlAndUploadEvent>
    {
        private readonly ICompanyRepository companyRepository;
        private readonly IConfigurationRepository configurationRepository;
        private readonly IEventBus eventBus;
        private readonly IFileService fileService;
        private readonly IDocSignService docSignService;
        private readonly IStorageProviderFactory _storageProviderFactory;
        private readonly ICloudFlareService _cloudFlareService;
        private readonly IJobTaskDetailService _jobTaskDetailService;
        private readonly ILogger<ResignXmlAndUploadEventHandler> _logger;

        public ResignXmlAndUploadEventHandler(ICompanyRepository companyRepository, IConfigurationRepository configurationRepository, IEventBus eventBus, IFileService fileService, IDocSignService docSignService,
            ICloudFlareService cloudFlareService, IStorageProviderFactory storageProviderFactory, IJobTaskDetailService jobTaskDetailService, ILogger<ResignXmlAndUploadEventHandler> logger)
        {
            this.companyRepository = companyRepository;
            this.configurationRepository = configurationRepository;
            this.eventBus = eventBus;
            this.fileService = fileService;
            this.docSignService = docSignService;
            _cloudFlareService = cloudFlareService;
            _storageProviderFactory = storageProviderFactory;
            _jobTaskDetailService = jobTaskDetailService;
            _logger = logger;
        }
        /// <summary>
        /// Dot matches newlines here, so this strips a signature block whether it sits on one line
        /// or spans several.
        /// </summary>
        private static readonly Lazy<Regex> removeSignature = new Lazy<Regex>(() => new Regex(@"<ds:Signature\s\S.+</ds:Signature>", RegexOptions.Singleline));

        public async Task Handle(ResignXmlAndUploadEvent @event)
        {
            byte[] signed;
            _logger.LogInformation($"[ResignXmlAndUploadEvent] EtaxNo: {@event.ETaxNo},DocumentNo:{@event.DocumentNo}");

            var company = await companyRepository.GetByIdAsync(@event.CompanyCode);

            // Stays null when the local read succeeds; a non-null value marks the XML as
            // cloud-sourced, which decides whether a failed local write is tolerated and whether
            // the cloud copy is written.
            CloudFlareFileInfo cloudFlareFileInfo = null;
            string original;
            try
            {
                original = await fileService.ReadAllTextAsync(@event.XmlPath);
                _logger.LogInformation($"[ResignXmlAndUploadEvent:original] EtaxNo: {@event.ETaxNo},DocumentNo:{@event.DocumentNo}");
            }
            catch (Exception ex)
            {
                // Any exception from the local read, not only a missing file, falls back to the
                // cloud copy looked up by e-tax number, document number and company code.
                var cloudFlareFile = await _cloudFlareService.GetCloudFlareFile(@event.ETaxNo, @event.DocumentNo, @event.CompanyCode);
                cloudFlareFileInfo = cloudFlareFile;
                // Without a cloud file, a path or a file name there is nothing to re-sign or write
                // back, so the handler ends without publishing the upload event.
                if ( cloudFlareFile == null || cloudFlareFile?.XmlPath == null || cloudFlareFile?.XmlFilename == null || cloudFlareFile?.XmlPath.Length ==0) {
                    _logger.LogInformation($"[ResignXmlAndUpload] cloud xml file not found EtaxNo: {@event.ETaxNo},DocumentNo:{@event.DocumentNo}");
                    return;
                }
                _logger.LogInformation($"[ResignXmlAndUploadEvent:cloudFlareFileInfo] EtaxNo: {@event.ETaxNo},DocumentNo:{@event.DocumentNo}");

                byte[] xmlContent = cloudFlareFile.XmlContent;                
                original = System.Text.Encoding.UTF8.GetString(xmlContent).Trim();

             
                // Text before the first '<' is dropped only when the trimmed content starts with
                // '?'; for "?abc<Invoice>" the substring from index 4 gives "<Invoice>".
                if (original.StartsWith("?"))
                {
                    

                    int firstTagIndex = original.IndexOf("<");
                    if (firstTagIndex >= 0)
                    {
                        original = original.Substring(firstTagIndex);
                    }
                    else
                    {                        
                        _logger.LogInformation("[ResignXml] Warning: Found invalid start character but no XML tag found.");
                        return;
                    }
                }
            }
         

            // The pattern is greedy, so with several signature blocks everything from the first
            // opening tag to the last closing tag is removed; with none the text is unchanged.
            var noCert = removeSignature.Value.Replace(original, string.Empty);
            string certificateContent;
            // The configured certificate content is a template whose {{HSMSlot}} placeholder is
            // replaced by the company's slot number before the signer is created.
            certificateContent = (await configurationRepository.GetValueByIdAsync((valdaRia.Core.Domain.Models.Enums.ConfigType)valdaRia.Core.Domain.Constants.ConfigCode.DocumentSignCertificateContent))
                .Replace("{{HSMSlot}}", company.Hsmslot.ToString());

            var signer = docSignService.CreateXmlSigner(certificateContent);

            var ms = new MemoryStream();
            try
            {
                // RetryAsync(3) allows up to four attempts; the first retry is not reported, later
                // retries send the exception to Exceptionless, and the final failure is rethrown.
                var retryPolicy = Polly.Policy
                    .Handle<Exception>()
                    .RetryAsync(3, onRetry: (ex, retryCount, context) =>
                    {
                        if (retryCount > 1)
                        {
                            ex.ToExceptionless().Submit();
                        }
                    });

                // leaveOpen is true so the memory stream outlives the writer, whose disposal
                // flushes the text into it; Encoding.UTF8 makes the writer put a byte order mark
                // first.
                await using (StreamWriter writer = new StreamWriter(ms, System.Text.Encoding.UTF8, -1, true))
                {
                    await writer.WriteAsync(noCert);
                }

                signed = await retryPolicy.ExecuteAsync(() =>
                {
                    // The first argument is the first non-null of CertificateCustomerCode,
                    // CustomerCode and CompanyCode; ms.ToArray() is taken again on each attempt.
                    return  signer.SignAsync(company.CertificateCustomerCode ?? company.CustomerCode ?? company.CompanyCode, ms.ToArray());
                });

                // A null result stops here, so nothing is written and no upload event is
                // published.
                if (signed == null)
                {
                    _logger.LogInformation($"[ResignXml] ERROR: Signed content is null.");
                    return;
                }


                // A failed local write is logged; it is swallowed only when the XML came from cloud
                // storage, so the cloud write and upload event still go ahead. Otherwise it is
                // rethrown and no upload is queued.
                try
                {
                    await retryPolicy.ExecuteAsync(() =>
                    {
                        return fileService.WriteAllBytesAsync(@event.XmlPath, signed);
                    });
                }
                catch (Exception ex)
                {                        
                    _logger.LogInformation($"[ResignXml] Warning: Could not save file to {@event.XmlPath}. Error: {ex.Message}");
                    if (cloudFlareFileInfo == null)
                    {
                        throw;
                    }
                }


                if (cloudFlareFileInfo != null)
                {
                    // The provider is chosen from the company and the cloud XML path; the signed
                    // bytes go under company code, cloud path and file name.
                    var storageProvider = await _storageProviderFactory.CreateStorageProviderAsync(
                        company,
                        cloudFlareFileInfo.XmlPath);

                    var filePath = Path.Combine(@event.CompanyCode, cloudFlareFileInfo.XmlPath, cloudFlareFileInfo.XmlFilename);
                    // Path.Combine uses the platform separator, so "C001\out\a.xml" becomes
                    // "C001/out/a.xml" here.
                    filePath = filePath?.Replace("\\", "/");

                    await storageProvider.WriteFullPathAsync(filePath, signed);
                }

                // Reached after a successful local write, or after a failed one when the XML came
                // from the cloud; both flags are sent as false.
                await eventBus.PublishAsync(new UploadEbXmlIntegrationEvent(@event.ETaxNo, @event.DocumentNo, HasNotifyCloudFlare: false, HasRedirectUploadEvent: false));                    
            }
            finally
            {
                if (ms != null)
                {
                    await ms.DisposeAsync();
                }
            }
        }
    }
}
