/*
 * Holds the per-job state for document generation: the template, company, profiles, product,
 * delivery flags, key pair, signers, output paths and storage service. It has three entry points.
 * The model overload of InitAsync copies values that were prepared elsewhere. The DataImportModel
 * overload loads them from repositories using the first delivery model's template token.
 * InitNoPgpKeyPairAsync resolves them from an eTaxNo and a job task, reads the worker settings and
 * may reserve DocOne IDs. Where a Product setting is non-null it overrides the Company one. Both
 * InitAsync overloads then derive DateCycle from the input file name, add the company-profile
 * workflow feature, load the PGP key, create the signers and open storage, in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using valdaRia.Core.Domain.DTOs;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Models;
using valdaRia.Core.Storage;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.ViewModels;
using Exceptionless;
using Solrabex.Cryptography.PGP;
using Solrabex.Cryptography.PGP.Keys;
using Solrabex.Hsm.Core.Interfaces;
using Solrabex.ThaiNLP.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Polly;
using Polly.Retry;
using SecureBlackbox.PDF;

namespace valdaRia.Core.Generator.Services;

public class GeneratorContext : IGeneratorContext, IDisposable
{
    /// <summary>
    /// Injected collaborators. PdfEncrypter is the only property filled from the constructor;
    /// everything else is set by one of the init methods or SetJobTask.
    /// </summary>
    private readonly ITemplateTokenRepository templateTokenRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly IProductRepository productRepository;
    private readonly IConfigurationRepository configurationRepository;
    private readonly ValdaRiaDbContext dbContext;
    private readonly IDocSignService docSignService;
    private readonly IStorageProviderFactory storageProviderFactory;
    private readonly ICompanyProfileRepository companyProfileRepository;
    private readonly IJobTaskRepository _jobTaskRepository;
    private readonly IETaxGoToneService _valdaRiaToneService;
    private readonly ILogger<GeneratorContext> _logger;
    private readonly ISystemUser systemUser;

    /// <summary>
    /// เช็คว่าได้โหลด Data แล้วรึยัง
    /// </summary>
    public bool Initialized { get; private set; }

    /// <summary>
    /// คีย์ PGP สำหรับเข้ารหัส
    /// </summary>
    public PgpPublicKey PgpPublicKey { get; private set; }

    public DataImportModel Data { get; private set; }

    /// <summary>
    /// Template token taken from the first delivery model's DeliveryInfo.
    /// </summary>
    public string Token { get; private set; }

    public TemplateToken Template { get; private set; }

    public Company Company { get; private set; }
    public Product Product { get; private set; }

    /// <summary>
    /// Set by each init method and overwritten by SetJobTask from the job task's EtaxNo.
    /// </summary>
    public string ETaxNo { get; private set; }
    /// <summary>
    /// Read from the injected system user on every access rather than stored.
    /// </summary>
    public string UserID => systemUser.UserId;

    /// <summary>
    /// True when the caller passes isBatch or there is more than one delivery model.
    /// InitNoPgpKeyPairAsync sets it when the job task's CountFile exceeds one.
    /// </summary>
    public bool IsBatchProcessing { get; private set; }

    public bool IsDocOne { get; private set; }


    public bool IsAutoSendMail { get; private set; }
    public bool IsAutoSendSms { get; private set; }
    public bool IsAutoSendRd { get; private set; }

    /// <summary>
    /// Cast from Product.WorkingFlag. It gates signer creation and decides how many DocOne IDs are
    /// requested.
    /// </summary>
    public Workings WorkingFlag { get; private set; }

    /// <summary>
    /// Filled by LoadPgpKeyPairAsync or LoadEncryptionAsync with only EncryptionKey, FileExtension
    /// and Id projected from the KeyPairs table.
    /// </summary>
    public KeyPair KeyPair { get; private set; }

    /// <summary>
    /// Created only when WorkingFlag includes ApplyDigitalSignature; otherwise it stays null.
    /// </summary>
    public IXmlSigner XmlSigner { get; private set; }

    public IPdfSigner PdfSigner { get; private set; }

    public IPdfEncrypter PdfEncrypter { get; private set; }

    public Configuration DocOneConfig { get; private set; }

    public string OutputPath { get; private set; }

    /// <summary>
    /// OutputPath joined with "Daily" and the current zoned date formatted as yyyyMMdd, giving one
    /// folder per day.
    /// </summary>
    public string OutputPathToday { get; private set; }

    // ตัวเก็บค่า path format
    public string PathFormat { get; set; } // < = thai,us,jp>/<year>/<month>/<file>

    public JobTask JobTask { get; private set; }
    /// <summary>
    /// Created from Company and OutputPath at the end of InitAsync and released in Dispose.
    /// </summary>
    public IStorageService StorageService { get; private set; }

    /// <summary>
    /// สำหรับคนที่ ปั๊ม PDF ออกมาแล้ว ต้องการส่งต่อกับของเรา (ไม่ต้องเซ็นลายเซ็น แต่ยัง Deliver ให้อยู่)
    /// </summary>
    public bool SkipSignPdfPrinting { get; private set; }

    /// <summary>
    /// Copied from the company. The UseCompanyProfileWorkflow bit may then be OR'd in, leaving the
    /// other bits untouched.
    /// </summary>
    public EnabledFeatures EnabledFeatures { get; private set; }

    public List<CompanyProfile> CompanyProfiles { get; private set; }
    /// <summary>
    /// Set by the DocOne ID request in InitNoPgpKeyPairAsync.
    /// </summary>
    public DocOneRequestDocOneIdResult DocOneRequestDocOneIdResult { get; set; }

    /// <summary>
    /// Read from configuration in InitNoPgpKeyPairAsync; falls back to 10 when the row is missing
    /// or not an integer.
    /// </summary>
    public int BatchSizeWorker { get; private set; }

    /// <summary>
    /// Same source and fallback of 10 as BatchSizeWorker.
    /// </summary>
    public int MaxWorker { get; private set; }

    /// <summary>
    /// Falls back to 3 when the configuration row is missing or not an integer.
    /// </summary>
    public int QueueRetry { get; set; }

    /// <summary>
    /// Assigned only by InitNoPgpKeyPairAsync.
    /// </summary>
    public string GroupId { get; private set; }

    public Configuration TimestampServer { get; private set; }

    /// <summary>
    /// Encryption Key สำหรับเข้ารหัส PDF
    /// </summary>
    public byte[] EncryptionKey { get; private set; }

    /// <summary>
    /// Only stores the dependencies; no data is loaded until an init method runs.
    /// </summary>
    public GeneratorContext(ITemplateTokenRepository templateTokenRepository, ICompanyRepository companyRepository,
        IProductRepository productRepository, IConfigurationRepository configurationRepository, ValdaRiaDbContext dbContext,
        IDocSignService docSignService, IStorageProviderFactory storageProviderFactory,
        ICompanyProfileRepository companyProfileRepository, IPdfEncrypter pdfEncrypter, IJobTaskRepository jobTaskRepository,
        ILogger<GeneratorContext> logger, IETaxGoToneService valdaRiaToneService, ISystemUser systemUser)
    {
        this.templateTokenRepository = templateTokenRepository;
        this.companyRepository = companyRepository;
        this.productRepository = productRepository;
        this.configurationRepository = configurationRepository;
        this.dbContext = dbContext;
        this.docSignService = docSignService;
        this.storageProviderFactory = storageProviderFactory;

        this.companyProfileRepository = companyProfileRepository;
        PdfEncrypter = pdfEncrypter;
        _jobTaskRepository = jobTaskRepository;
        _logger = logger;
        _valdaRiaToneService = valdaRiaToneService;
        this.systemUser = systemUser;
    }

    /// <summary>
    /// โหลดข้อมูลจาก DataImport ที่กรอกเป็น JSON เข้าไป
    /// </summary>
    public async Task InitAsync(GeneratorContextModel contextModel)
    {
        Data = contextModel.Data;
        Token = contextModel.Token;
        Template = contextModel.Template;
        Company = contextModel.Company;
        CompanyProfiles = contextModel.CompanyProfiles;
        Product = contextModel.Product;
        ETaxNo = contextModel.ETaxNo;
        IsBatchProcessing = contextModel.IsBatchProcessing;
        IsDocOne = contextModel.IsDocOne;
        IsAutoSendMail = contextModel.IsAutoSendMail;
        IsAutoSendSms = contextModel.IsAutoSendSms;
        IsAutoSendRd = contextModel.IsAutoSendRd;
        EnabledFeatures = contextModel.EnabledFeatures;
        WorkingFlag = contextModel.WorkingFlag;
        KeyPair = contextModel.KeyPair;
        PgpPublicKey = contextModel.PgpPublicKey;
        DocOneConfig = contextModel.DocOneConfig;
        OutputPath = contextModel.OutputPath;
        OutputPathToday = contextModel.OutputPathToday;
        SkipSignPdfPrinting = contextModel.SkipSignPdfPrinting;
        // Initialized is set here, before the DateCycle, key, signer and storage steps. An
        // exception in those steps reaches the caller with the flag already true.
        Initialized = true;
        JobTask = contextModel.JobTask;

        // DateCycle is derived only when the data has none and the product defines a file name
        // pattern. Product must therefore be set at this point.
        if(Data?.DateCycle is null && !string.IsNullOrEmpty(Product.FilenameCyclePattern))
        {
            if(!string.IsNullOrEmpty(Data?.InputFileName))
            {
                try
                {
                    // Group 1 of the pattern must capture the date text, which is parsed with the
                    // product's exact format and culture. If the pattern does not match, DateCycle
                    // stays null.
                    var regex = new Regex(Product.FilenameCyclePattern);
                    var match = regex.Match(Data.InputFileName);
                    if(match.Success)
                    {
                        var dateStr = match.Result("$1");
                        Data.DateCycle = DateTime.ParseExact(dateStr, Product.FileNameCycleFormat,
                            CultureInfo.GetCultureInfo(Product.FileNameCycleCulture));
                    }
                }
                catch (Exception e)
                {
                    // A bad pattern, unknown culture name or text that does not fit the format is
                    // reported with the DateCycle tag and swallowed, so initialization continues.
                    e.ToExceptionless().AddTags("DateCycle").Submit();
                }
            }
        }

        // A company with no WorkflowPath but at least one profile switches on the company-profile
        // workflow. A null profile list compares false and adds nothing.
        if(string.IsNullOrEmpty(Company.WorkflowPath))
        {
            if(CompanyProfiles?.Count > 0)
            {
                EnabledFeatures |= EnabledFeatures.UseCompanyProfileWorkflow;
            }
        }

        // The order matters. The key load reads Product and Company, the signers need WorkingFlag
        // and Company.Hsmslot, and storage needs OutputPath.
        await LoadPgpKeyPairAsync();
        await CreateSignerAsync();

        StorageService = await storageProviderFactory.CreateStorageProviderAsync(Company, OutputPath);
    }

    /// <summary>
    /// โหลดข้อมูลจาก DataImport ที่กรอกเป็น JSON เข้าไป
    /// </summary>
    public async Task InitAsync(DataImportModel dataImportModel, bool isBatch = false)
    {
        // Records each init call, with the whole import model and the batch flag, as a
        // feature-usage event.
        ExceptionlessClient.Default.CreateFeatureUsage("[Init]")
            .AddObject(dataImportModel, nameof(dataImportModel))
            .AddObject(isBatch, nameof(isBatch))
            .AddTags(["Init"])
            .Submit();

        try
        {
            Data = dataImportModel;

            // Indexes the first delivery model. An empty list throws here and lands in the catch
            // below.
            Token = Data.DeliveryModels[0].DeliveryInfo.TemplateToken;

            // ดึงข้อมูล Template และ Company เพื่อไม่ให้ Load ทุกรอบ
            Template = await templateTokenRepository.GetByToken(Token);
            // The company comes from the template's CompanyCode, not from the delivery info.
            Company = await companyRepository.GetByCompanyCode(Template.CompanyCode);
            CompanyProfiles = await companyProfileRepository.GetByMainCompanyGuid(Company.GuId);
            Product = await productRepository.GetCompanyProductByKey(Template.CompanyCode, Template.ProductCode,
                Template.TemplateNo);
            ETaxNo = Data.DeliveryModels[0].eTaxNo;
            IsBatchProcessing = isBatch || (Data.DeliveryModels.Count > 1);
            // The Product value wins when it is non-null. For example, Product.IsDocOne false with
            // Company.IsDocOne true gives false; a null Product value gives true.
            IsDocOne = Product.IsDocOne ?? Company.IsDocOne;
            IsAutoSendMail = Product.IsAutoSendMail ?? Company.IsAutoSendMail;
            IsAutoSendSms = Product.IsAutoSendSms ?? Company.IsAutoSendSms;
            IsAutoSendRd = Product.IsAutoSendRd ?? Company.IsAutoSendRd;
            EnabledFeatures = Company.EnabledFeatures;
            WorkingFlag = (Workings)Product.WorkingFlag;
            SkipSignPdfPrinting = Product.CustomDeliverySetting.HasFlag(CustomDeliverySettings.SkipSignPdfPrinting);
            DocOneConfig = await configurationRepository.GetById(ConfigType.DocOne);

            OutputPath = Product.OutputPath ?? Company.OutputPath;
            var date = ZonedDateTime.ZonedDateTimeHelper.Now.ToString("yyyyMMdd");
            OutputPathToday = Path.Combine(OutputPath, "Daily", date);

        }
        catch (Exception e)
        {
            ExceptionlessClient.Default.CreateFeatureUsage("[Init] exception")
                .AddObject(dataImportModel, nameof(dataImportModel))
                .AddObject((e.ToString()), "exceptions")
                .Submit();
        }

        // Unlike the other overload, InputFileName is not checked first. A null name makes
        // Regex.Match throw ArgumentNullException, which the catch below reports.
        if(dataImportModel.DateCycle is null &&
           !string.IsNullOrEmpty(Product.FilenameCyclePattern))
        {
            try
            {
                var regex = new Regex(Product.FilenameCyclePattern);
                var match = regex.Match(dataImportModel.InputFileName);
                if(match.Success)
                {
                    var dateStr = match.Result("$1");
                    dataImportModel.DateCycle =
                        DateTime.ParseExact(dateStr, Product.FileNameCycleFormat,
                            CultureInfo.GetCultureInfo(Product.FileNameCycleCulture));
                }
            }
            catch (Exception e)
            {
                e.ToExceptionless().AddTags("DateCycle").Submit();
            }
        }

        if(string.IsNullOrEmpty(Company.WorkflowPath))
        {
            if(CompanyProfiles?.Count > 0)
            {
                EnabledFeatures |= EnabledFeatures.UseCompanyProfileWorkflow;
            }
        }

        // Key, signer and storage failures are reported rather than thrown. In that case
        // Initialized keeps its previous value, so callers can detect an incomplete setup.
        try
        {
            await LoadPgpKeyPairAsync();
            await CreateSignerAsync();

            StorageService = await storageProviderFactory.CreateStorageProviderAsync(Company, OutputPath);

            Initialized = true;

            ExceptionlessClient.Default.CreateFeatureUsage("[InitAsync] Successfully")
                .AddObject(dataImportModel, nameof(dataImportModel))
                .Submit();
        }
        catch (Exception e)
        {
            ExceptionlessClient.Default.CreateFeatureUsage("[InitAsync] exception")
                .AddObject(dataImportModel, nameof(dataImportModel))
                .AddObject((e.ToString()), "exceptions")
                .Submit();
        }
    }

    /// <summary>
    /// ดึงข้อมูล PgpKey มาก็ต่อเมื่อเรียกใช้เท่านั้น
    /// </summary>
    private async Task<PgpPublicKey> LoadPgpKeyPairAsync()
    {
        // The product's key pair id overrides the company's.
        var keyPairId = Product.KeyPairId ?? Company.KeyPairId;

        // Skips the load when no key pair is configured or a public key is already present, so a
        // second init reuses the existing key.
        if(keyPairId is not null && PgpPublicKey is null)
        {
            // Only an active row with the matching id is read. If none matches, KeyPair is null
            // and the stream construction on the next line throws to the caller.
            KeyPair = await dbContext.KeyPairs.AsNoTracking()
                .Where(it => it.Id == keyPairId.Value && it.IsActive == true)
                .Select(it => new KeyPair()
                {
                    EncryptionKey = it.EncryptionKey,
                    FileExtension = it.FileExtension,
                    Id = it.Id,
                })
                .FirstOrDefaultAsync();

            await using var memoryStream = new MemoryStream(KeyPair.EncryptionKey);
            // The stored EncryptionKey bytes are wrapped in a stream and passed to
            // PgpEncryptionKeys.ReadPublicKey. The stream is disposed when the block ends.
            PgpPublicKey = PgpEncryptionKeys.ReadPublicKey(memoryStream);
        }

        return PgpPublicKey;
    }

    /// <summary>
    /// Runs the same key pair query as LoadPgpKeyPairAsync but never parses the bytes, so
    /// PgpPublicKey stays null. InitNoPgpKeyPairAsync uses this path.
    /// </summary>
    private async Task LoadEncryptionAsync()
    {
        var keyPairId = Product.KeyPairId ?? Company.KeyPairId;
        if(keyPairId is not null && PgpPublicKey is null)
        {
            KeyPair = await dbContext.KeyPairs.AsNoTracking()
                .Where(it => it.Id == keyPairId.Value && it.IsActive == true)
                .Select(it => new KeyPair()
                {
                    EncryptionKey = it.EncryptionKey,
                    FileExtension = it.FileExtension,
                    Id = it.Id,
                })
                .FirstOrDefaultAsync();
        }
    }

    private async Task CreateSignerAsync()
    {
        // Without the ApplyDigitalSignature flag no signer is built and the signer properties stay
        // null.
        if(!WorkingFlag.HasFlag(Workings.ApplyDigitalSignature))
        {
            return;
        }

        var docSignEndpointConfiguration = await configurationRepository.GetById(ConfigType.DocSignEndpoint);
        // The configured endpoint contains a {{HSMSlot}} placeholder. For example,
        // ".../{{HSMSlot}}/sign" with Hsmslot 3 becomes ".../3/sign".
        var docSignEndpoint = docSignEndpointConfiguration.Value.Replace("{{HSMSlot}}", Company.Hsmslot.ToString());

        // Retries only EElPDFError with exactly that message. Retry(3) allows up to four calls in
        // total; any other exception propagates immediately.
        RetryPolicy retryPolicy = Policy.Handle<SBPDFCore.EElPDFError>(it =>
                it.Message == "Security handler already registered")
            .Retry(3);

        // Each signer gets its own Execute, so a retry while creating the PDF signer does not
        // rebuild the XML signer.
        retryPolicy.Execute(() => XmlSigner = docSignService.CreateXmlSigner(docSignEndpoint));
        retryPolicy.Execute(() => PdfSigner = docSignService.CreatePdfSigner(docSignEndpoint));

        // The timestamp server is optional. A missing row or empty value leaves the PDF signer
        // without one.
        var timestampServer = await configurationRepository.GetById(ConfigType.DocSignPdfTimestampServer);
        if(!string.IsNullOrEmpty(timestampServer?.Value))
        {
            PdfSigner.SetTimestampServer(timestampServer.Value);
        }
    }

    /// <summary>
    /// Rebinds the context to another job task; ETaxNo follows the task's EtaxNo.
    /// </summary>
    public void SetJobTask(JobTask jobTask)
    {
        JobTask = jobTask;
        ETaxNo = jobTask.EtaxNo;
    }

    /// <summary>
    /// Releases only the storage service; the signers are left as they are.
    /// </summary>
    public void Dispose()
    {
        StorageService?.Dispose();
    }

    /// <summary>
    /// โหลดข้อมูลจาก eTaxNo เข้าไป
    /// </summary>
    public async Task<GeneratorContextResultDto> InitNoPgpKeyPairAsync(string eTaxNo, string groupId, DataImportModel data)
    {
        // IsSuccess is set only at the very end. Every early return leaves just a Message
        // describing which lookup failed.
        var result = new GeneratorContextResultDto();

        try
        {
            var token = data.DeliveryModels[0].DeliveryInfo.TemplateToken;
            // The seller tax id comes from the first document of the first delivery model and is
            // trimmed before its length is checked.
            var companyProfileCode = data.DeliveryModels[0].Documents[0].Header.SellerTradeParty.TaxId.Trim();
            var companyCode = data.DeliveryModels[0].DeliveryInfo.CompanyCode;

            // When no company code is supplied, an 18-character seller id is split into its first
            // 13 characters and its last 5 to find a company profile by branch. Any other length
            // leaves companyCode as it was.
            if (string.IsNullOrEmpty(companyCode) && !string.IsNullOrEmpty(companyProfileCode) &&
                companyProfileCode.Length == 18)
            {
                var companyProfile = await companyProfileRepository.GetByBranchNo(companyProfileCode.Substring(0, 13), companyProfileCode[^5..]);
                companyCode = companyProfile?.CompanyCode;
            }

            // Profiles are looked up by the resolved company code. An empty result stops
            // initialization with the not-found message.
            var companyProfiles = await companyProfileRepository.GetByCompanyCode(companyCode);
            _logger.LogInformation("CompanyProfiles retrieved: Count={Count}, CompanyProfileCode={CompanyProfileCode}, Profiles={Profiles}",
                companyProfiles.Count, companyCode, string.Join(", ", companyProfiles.Select(p => $"Code:{p.CompanyCode}, TaxId:{p.TaxId}]")));

            if (!companyProfiles.Any())
            {
                result.Message = $"{ErrorList.CompanyProfileNotFoundInDatabase} CompanyProfile not found with guid {Company?.GuId}";
                return result;
            }

            var template = await templateTokenRepository.GetByToken(token);

            if (template == null)
            {
                result.Message = $"{ErrorList.TemplateNotFoundInDatabase} Template not found with token {token}";
                return result;
            }

            // The job task is keyed by eTaxNo. Its CompanyCode, not the template's, selects the
            // Company below.
            JobTask = await _jobTaskRepository.GetByIdAsync(eTaxNo);
            if (JobTask == null)
            {
                result.Message = $"{ErrorList.JobTaskNotFoundInDatabase} JobTask not found EtaxNo: {eTaxNo}";
                return result;
            }

            Company = await companyRepository.GetByCompanyCode(JobTask.CompanyCode);
            if (Company == null)
            {
                result.Message = $"{ErrorList.CompanyNotFoundInDatabase} Company not found with code {template.CompanyCode}";
                return result;
            }

            // The resolved company code is passed as companyProfileCode.
            Product = await HandleTemplateToken(template, companyCode);

            if (Product == null)
            {
                result.Message = $"{ErrorList.ProductNotFoundInDatabase} Product not found with code {JobTask.ProductCode}";
                return result;
            }

            IsDocOne = Product.IsDocOne ?? Company.IsDocOne;
            Token = token;
            ETaxNo = JobTask.EtaxNo;
            GroupId = groupId;
            IsBatchProcessing = JobTask.CountFile > 1;
            IsAutoSendMail = Product.IsAutoSendMail ?? Company.IsAutoSendMail;
            IsAutoSendSms = Product.IsAutoSendSms ?? Company.IsAutoSendSms;
            IsAutoSendRd = Product.IsAutoSendRd ?? Company.IsAutoSendRd;
            EnabledFeatures = Company.EnabledFeatures;
            WorkingFlag = (Workings)Product.WorkingFlag;
            SkipSignPdfPrinting = Product.CustomDeliverySetting.HasFlag(CustomDeliverySettings.SkipSignPdfPrinting);
            DocOneConfig = await configurationRepository.GetById(ConfigType.DocOne);

            OutputPath = Product.OutputPath ?? Company.OutputPath;
            OutputPathToday = Path.Combine(OutputPath, "Daily", ZonedDateTime.ZonedDateTimeHelper.Now.ToString("yyyyMMdd"));

            // Each worker setting is parsed from configuration. A missing row or a non-integer
            // value such as "abc" falls back to 10, 10 and 3 respectively.
            var batchSizeWorkerConfig = await configurationRepository.GetById(ConfigType.BatchSizeWorker);
            var maxWorkerConfig = await configurationRepository.GetById(ConfigType.MaxWorker);
            var queueRetryConfig = await configurationRepository.GetById(ConfigType.QueueRetry);

            BatchSizeWorker = batchSizeWorkerConfig != null && int.TryParse(batchSizeWorkerConfig.Value, out var batchSizeWorker) ? batchSizeWorker : 10;
            MaxWorker = maxWorkerConfig != null && int.TryParse(maxWorkerConfig.Value, out var maxWorker) ? maxWorker : 10;
            QueueRetry = queueRetryConfig != null && int.TryParse(queueRetryConfig.Value, out var queueRetry) ? queueRetry : 3;

            var docSignPdfTimestampServerConfig = await configurationRepository.GetById(ConfigType.DocSignPdfTimestampServer);

            // Loads the key pair bytes without building a PGP public key.
            await LoadEncryptionAsync();

            if (IsDocOne)
            {
                // Counts documents across all delivery models. For example, models with 3 and 2
                // documents give 5, which becomes 10 under CreatingTaxInvoice.
                var documentQty = data.DeliveryModels.SelectMany(it => it.Documents).Count();
                if (WorkingFlag.HasFlag(Workings.CreatingTaxInvoice))
                {
                    documentQty = documentQty * 2;
                }
                else if(!WorkingFlag.HasFlag(Workings.GeneratingServiceInvoice) && !WorkingFlag.HasFlag(Workings.ProcessJobTask))
                {
                    documentQty = 0;
                }

                if (documentQty > 0)
                {
                    // Retries when the result is null or has TaskId 0. Five retries wait 1, 4, 9,
                    // 16 and 25 seconds, so there are at most six calls over about 55 seconds of
                    // waiting.
                    var pollingPolicy = Policy.HandleResult<DocOneRequestDocOneIdResult>(it => it == null || it.TaskId == 0)
                    .WaitAndRetryAsync(5, time => TimeSpan.FromSeconds(Math.Pow(time, 2)));

                    // A null CustomerCode is sent as an empty string. JobCycle is the current
                    // zoned date with the time removed.
                    DocOneRequestDocOneIdRequest docOneRequest = new()
                    {
                        CustomerCode = Company.CustomerCode ?? "",
                        ProductCode = Product.ProductCode,
                        JobCycle = ZonedDateTime.ZonedDateTimeHelper.Now.Date,
                        RequestQty = documentQty
                    };

                    DocOneRequestDocOneIdResult = await pollingPolicy.ExecuteAsync(async () =>
                    {
                        // Exceptions from the service are logged and turned into null, so they
                        // trigger another retry instead of escaping the policy.
                        try
                        {
                            var docOneRequestResult = await _valdaRiaToneService.DocOneRequestDocOneId(docOneRequest);
                            Console.WriteLine($"DocOne ID request result: {docOneRequestResult}");
                            
                            return docOneRequestResult;
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex.Message);
                            return null;
                        }
                    });
                    // Only a null final result fails here. A final result with TaskId 0 is kept
                    // and the method still reports success.
                    if (DocOneRequestDocOneIdResult == null)
                    {
                        result.Message = "Failed to request DocOne ID";
                        return result;
                    }

                }
            }
        }
        catch (Exception ex)
        {
            result.Message = $"Failed to initialize generatorContext: {ex.ToString()}";
            return result;
        }
        result.IsSuccess = true;
        return result;
    }

    /// <summary>
    /// Company codes starting with "G" (case-insensitive), except those starting with "GO00008",
    /// find the product by company and company profile code. All others use the template's product
    /// code and template number. A missing product throws InvalidOperationException, which
    /// InitNoPgpKeyPairAsync turns into a failure message.
    /// </summary>
    private async Task<Product> HandleTemplateToken(TemplateToken template, string companyProfileCode)
    {
        Product product;

        if (template.CompanyCode.StartsWith("G", StringComparison.OrdinalIgnoreCase) &&
            !template.CompanyCode.StartsWith("GO00008", StringComparison.OrdinalIgnoreCase))
        {
            product = await productRepository.GetProductByCompanyProfileCode(template.CompanyCode,
                companyProfileCode);

            if (product == null)
            {
                throw new InvalidOperationException($"Product not found for CompanyCode: '{template.CompanyCode}', CompanyProfileCode: '{companyProfileCode}'");
            }
        }
        else
        {
            product = await productRepository.GetCompanyProductByKey(template.CompanyCode, template.ProductCode,
                template.TemplateNo);

            if (product == null)
            {
                throw new InvalidOperationException($"Product not found for CompanyCode: '{template.CompanyCode}', ProductCode: '{template.ProductCode}', TemplateNo: '{template.TemplateNo}'");
            }
        }

        return product;
    }
}
