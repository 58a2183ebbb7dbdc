/*
 * Converts incoming tax-invoice data into import models, validates them and, on the modal path,
 * charges coins and publishes an import event. CSV text and JSON objects go through
 * convertorService first; a JSON object whose runtime shape is one-header is converted into the
 * standard DataImportModel before validation or sending. GetSellerInfoAsync reads the current
 * company's profiles and resolves their address codes to names with one batch lookup per address
 * level. SendJsonFromModal runs a fixed sequence: fill blank passwords, convert, validate, pay,
 * publish. Any exception in that sequence becomes a failed result instead of propagating.
 */
using AutoMapper;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Constants;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Delivery.Domain.IntegrationEventHandlers;
using valdaRia.Delivery.Domain.Interfaces.SolrabexCore;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Exceptionless;
using Newtonsoft.Json.Linq;

namespace valdaRia.Core.Generator.Services
{
    public partial class ValdaRiaService : IETaxGoService
    {
        private readonly IMapper mapper;
        private readonly ISystemUser systemUser;
        private readonly IJobTaskService jobTaskService;
        private readonly IRequestLogService requestLogService;
        private readonly IValidationService validateService;
        private readonly IGeneratorService generatorService;
        private readonly IConvertorService convertorService;
        private readonly ICoinService coinService;
        private readonly ITemplateTokenRepository templateTokenRepository;
        private readonly IProductRepository productRepository;
        private readonly IProvinceRepository provinceRepository;
        private readonly IDistrictRepository districtRepository;
        private readonly ISubDistrictRepository subDistrictRepository;
        private readonly IPostRepository postRepository;
        private readonly EventBus.Abstractions.IEventBus eventBus;
        private readonly IJobTaskDetailRepository jobTaskDetailRepository;
        private readonly IGeneratorContext generatorContext;
        private readonly ICompanyProfileRepository companyProfileRepository;
        private readonly IAddressV2Repository addressV2Repository;
        private readonly IPdfTemplateSettingRepository pdfTemplateSettingRepository;
        private readonly IPdfTemplateRepository pdfTemplateRepository;
        private readonly IPdfmeService pdfmeService;
        private readonly ICompanyRepository companyRepository;
        private readonly ISolrabexCoreService _solrabexCoreService;
        private readonly IWebHookActivityRepository webHookActivityRepository;
        private readonly WebhookNotificationEventHandler webhookNotificationEventHandler;
        private readonly IWebhookActivityInitializationService _webhookActivityInitializationService;

        /// <summary>
        /// Stores each injected service as given, with no argument checks. Note that the eventbus
        /// parameter feeds the eventBus field.
        /// </summary>
        public ValdaRiaService(IMapper mapper, ISystemUser systemUser, IJobTaskService jobTaskService, IRequestLogService requestLogService,
            IValidationService validateService, IGeneratorService generatorService,
            ITemplateTokenRepository templateTokenRepository, IProductRepository productRepository,
            IProvinceRepository provinceRepository, IDistrictRepository districtRepository, ISubDistrictRepository subDistrictRepository, IPostRepository postRepository, IConvertorService convertorService, ICoinService coinService,
            EventBus.Abstractions.IEventBus eventbus, IJobTaskDetailRepository jobTaskDetailRepository, IGeneratorContext generatorContext, ICompanyProfileRepository companyProfileRepository,
            IAddressV2Repository addressV2Repository, IPdfTemplateSettingRepository pdfTemplateSettingRepository,
            IPdfTemplateRepository pdfTemplateRepository, IPdfmeService pdfmeService, ICompanyRepository companyRepository, ISolrabexCoreService solrabexCoreService,
            IWebHookActivityRepository webHookActivityRepository, WebhookNotificationEventHandler webhookNotificationEventHandler,
            IWebhookActivityInitializationService webhookActivityInitializationService)
        {
            this.mapper = mapper;
            this.systemUser = systemUser;
            this.jobTaskService = jobTaskService;
            this.requestLogService = requestLogService;
            this.validateService = validateService;
            this.generatorService = generatorService;
            this.templateTokenRepository = templateTokenRepository;
            this.productRepository = productRepository;
            this.provinceRepository = provinceRepository;
            this.districtRepository = districtRepository;
            this.subDistrictRepository = subDistrictRepository;
            this.postRepository = postRepository;
            this.convertorService = convertorService;
            this.coinService = coinService;
            this.eventBus = eventbus;
            this.jobTaskDetailRepository = jobTaskDetailRepository;
            this.generatorContext = generatorContext;
            this.companyProfileRepository = companyProfileRepository;
            this.addressV2Repository = addressV2Repository;
            this.pdfTemplateSettingRepository = pdfTemplateSettingRepository;
            this.pdfTemplateRepository = pdfTemplateRepository;
            this.pdfmeService = pdfmeService;
            this.companyRepository = companyRepository;
            _solrabexCoreService = solrabexCoreService;
            this.webHookActivityRepository = webHookActivityRepository;
            this.webhookNotificationEventHandler = webhookNotificationEventHandler;
            _webhookActivityInitializationService = webhookActivityInitializationService;
        }

        /// <summary>
        /// The CSV text is first turned into the standard model so the same validator serves both
        /// CSV and JSON input. Conversion exceptions reach the caller unhandled.
        /// </summary>
        public async Task<ViewModels.ValidationResult> ValidateCsv(string data)
        {
            var standardModel = await convertorService.ConvertStandardModel(data);
            return await validateService.Validation(standardModel);
        }

        /// <summary>
        /// The static converter picks the model shape from the JSON. A one-header result is routed
        /// through conversion, and anything else goes straight to validation. The method is not
        /// async and returns the chosen overload's task directly.
        /// </summary>
        public Task<ViewModels.ValidationResult> ValidateJson(JObject data)
        {
            var dataModel = ConvertorService.ConvertToDataImportModel(data);

            if (dataModel is DataImportModelOneHeader dataModelOneHeader)
                return ValidateJson(dataModelOneHeader);
            else
                return ValidateJson(dataModel as DataImportModel);
        }

        /// <summary>
        /// A one-header model must be flattened into the standard model before validateService can
        /// check it.
        /// </summary>
        public async Task<ViewModels.ValidationResult> ValidateJson(DataImportModelOneHeader data)
        {
            var standardModel = await convertorService.ConvertStandardModel(data);
            return await ValidateJson(standardModel);
        }

        public async Task<ViewModels.ValidationResult> ValidateJson(DataImportModel data)
        {
            return await validateService.Validation(data);
        }

        /// <summary>
        /// Labels the call "SendCsv" and marks it as a batch, so CSV imports are always sent in
        /// batch mode.
        /// </summary>
        public async Task<ViewModels.SendDataResponse> SendCsv(string data)
        {
            var standardModel = await convertorService.ConvertStandardModel(data);
            return await SendJson(standardModel, "SendCsv", true);
        }

        /// <summary>
        /// Dispatches on the converted model's runtime type the same way ValidateJson does, passing
        /// the method label and batch flag through unchanged.
        /// </summary>
        public async Task<SendDataResponse> SendJson(JObject data, string method, bool isBatch)
        {
            var dataModel = ConvertorService.ConvertToDataImportModel(data);

            if (dataModel is DataImportModelOneHeader dataModelOneHeader)
                return await SendJson(dataModelOneHeader, method, isBatch);
            else
                return await SendJson(dataModel as DataImportModel, method, isBatch);

        }

        #region V2
        /// <summary>
        /// Returns the HSM-specific one-header mapping typed as object, so callers receive the
        /// mapped model without a concrete type.
        /// </summary>
        public async Task<object> MapCalculateTaxInvoiceAsync(TaxInvoiceViewModel data)
        {
            return await MapDataFromGenericModelToValdaRiaOneHeaderForHSM(data);
        }

        /// <summary>
        /// This method runs validation on the converted model, but the result is not
        /// returned or acted on. The converted model is returned whether or not it validated.
        /// </summary>
        public async Task<DataImportModelOneHeader> GenerateTaxInvoiceAsync(TaxInvoiceViewModel data)
        {
            var model = await MapDataFromGenericModelToValdaRiaOneHeader(data);
            await ValidateJson(model);
            return model;
        }
        /// <summary>
        /// Profiles are looked up by the signed-in user's company code. When there are none, or the
        /// repository returns null, the response carries an empty address list rather than null.
        /// </summary>
        public async Task<SendDataSellerResponse> GetSellerInfoAsync()
        {
            var profiles = await companyProfileRepository.GetCompanyProfilesByCompanyCodeAsync(systemUser.CompanyCode);
            if (profiles == null || !profiles.Any())
            {
                return new SendDataSellerResponse
                {
                    CompanyAddresses = []
                };
            }

            // Distinct codes let each address table be queried once for all profiles. For example,
            // three profiles in two provinces give two province codes and one province query.
            var districtCodes = profiles.Select(p => p.DistrictCode).Distinct().ToList();
            var provinceCodes = profiles.Select(p => p.ProvinceCode).Distinct().ToList();
            var subDistrictCodes = profiles.Select(p => p.SubDistrictCode).Distinct().ToList();

            // ToDictionary throws ArgumentException if the repository returns the same code twice.
            // Any such exception reaches the caller, because this method has no catch.
            var districts = (await addressV2Repository.GetDistrictsListByCodeAsync(districtCodes, CancellationToken.None))
                .ToDictionary(d => d.DistrictCode, d => d.DistrictName);

            var provinces = (await addressV2Repository.GetProvincesListByCodeAsync(provinceCodes, CancellationToken.None))
                .ToDictionary(p => p.ProvinceCode, p => p.ProvinceName);

            var subDistricts = (await addressV2Repository.GetSubDistrictsListByCodeAsync(subDistrictCodes, CancellationToken.None))
                .ToDictionary(sd => sd.SubDistrictCode, sd => sd.SubDistrictName);

            // A profile code with no match in its lookup leaves that name null instead of failing.
            // CityName and Province both take the province name.
            var companyAddresses = profiles.Select(profile => new CompanyAddress
            {
                CompanyName = profile.CompanyName,
                TaxId = profile.TaxId,
                BranchCode = profile.BranchNo,
                PhoneNumber = profile.PhoneNumber,
                Address1 = profile.Address1,
                Address2 = profile.Address2,
                CityName = provinces.TryGetValue(profile.ProvinceCode, out var cityName) ? cityName : null,
                SubDistrict = subDistricts.TryGetValue(profile.SubDistrictCode, out var subDistrict) ? subDistrict : null,
                District = districts.TryGetValue(profile.DistrictCode, out var district) ? district : null,
                Province = provinces.TryGetValue(profile.ProvinceCode, out var province) ? province : null,
                PostCode = profile.PostCode
            }).ToList();

            return new SendDataSellerResponse
            {
                CompanyAddresses = companyAddresses
            };
        }
        #endregion

        /// <summary>
        /// Returns a ValidationPaidResult whose Validate and IsPaid flags tell the caller how far
        /// the import got. Only the first failure stops the flow.
        /// </summary>
        public async Task<ViewModels.ValidationPaidResult> SendJsonFromModal(JObject data, CancellationToken cancellationToken)
        {
            var result = new ViewModels.ValidationPaidResult();
            // Logs the raw request before processing, so the input is recorded even when
            // conversion later fails.
            ExceptionlessClient.Default.CreateLog("SendJsonFromModal", Exceptionless.Logging.LogLevel.Info)
                .SetMessage("Starting to send data from modal.")
                .AddObject(data, "Data")
                .SetSource($"SendJsonFromModal")
                .AddTags("SendJsonFromModal")
                .Submit();
            try
            {
                // The cast throws InvalidCastException if the converter yields a different model
                // type. The outer catch turns that into a failed result carrying the exception
                // message.
                var model = (DataImportModelOneHeader)convertorService.ConvertDataImportModel(data);
                foreach (var doc in model.Documents)
                {
                    // Only documents without a password are examined. A password supplied by the
                    // caller is kept as is.
                    if (string.IsNullOrWhiteSpace(doc.DeliveryInfo.Password))
                    {
                        if (string.IsNullOrWhiteSpace(doc.DeliveryInfo.CompanyCode))
                        {
                            // Returns the default-constructed result at once. Later documents are
                            // not examined, and nothing is validated, charged or published.
                            return result;
                        }
                        var companyProfile = (await companyProfileRepository.GetByCompanyCode(doc.DeliveryInfo.CompanyCode))?.FirstOrDefault();
                        if (companyProfile == null)
                        {
                            // If the company code matches no profile, the whole request also ends
                            // with the default result.
                            return result;
                        }
                        // The comparison with true means a null setting counts as false, so no
                        // password is generated.
                        if (companyProfile.IsSendPdfPassword == true)
                        {
                            // The password is derived from the buyer's tax ID and its scheme ID,
                            // so it can be reproduced from the invoice's buyer data.
                            doc.DeliveryInfo.Password = PasswordHelper.GeneratePassword(doc.Header.BuyerTradeParty.TaxId, doc.Header.BuyerTradeParty.TaxIdSchemeId);
                        }
                    }
                }
                // Conversion runs after the password loop so the generated passwords are carried
                // into the standard model that is validated and charged.
                var standardModel = await convertorService.ConvertStandardModel(model);
                // AutoMapper copies the validation outcome into the paid result, so Validate and
                // any error details come from the validator.
                result = mapper.Map<ViewModels.ValidationPaidResult>(await validateService.Validation(standardModel));
                if (result.Validate == false)
                {
                    ExceptionlessClient.Default.CreateLog("SendJsonFromModal", $"Failed validation", Exceptionless.Logging.LogLevel.Error)
                        .AddObject(standardModel, "model")
                        .AddObject(result, "result")
                        .AddTags(LogTagGroup.SendJsonFromModal)
                        .Submit();

                    // Failed validation returns before payment, so no coins are charged for
                    // invalid data.
                    return result;
                }
                // Coins are charged against the signed-in company with the source label
                // "ImportWeb". A return of -1 is treated as payment not made.
                var coinpaid = await coinService.CalculateAndPay(systemUser.CompanyCode, standardModel, "ImportWeb", cancellationToken);
                if (coinpaid == -1)
                {
                    ExceptionlessClient.Default.CreateFeatureUsage("[SendJsonFromModal] conint == -1 ")
                        .AddTags(LogTagGroup.SendJsonFromModal)
                        .AddObject(coinpaid, "coinPaid")
                        .Submit();

                    result.IsPaid = false;
                    // Returns with IsPaid false and the validation fields unchanged. Nothing is
                    // published.
                    return result;
                }
                // IsPaid is set before publishing, so it stays true even if publishing later fails
                // and the outer catch sets Validate to false.
                result.IsPaid = true;

                var importEvent = new DataImportEventModel
                {
                    Data = standardModel,
                };

                // An access level of 99 is recorded as an API import with no user ID. Any other
                // level is recorded as a Web import tagged with the user's ID.
                if (systemUser.AccessLevel == 99)
                {
                    importEvent.UserType = UserHistoryType.API;
                }
                else
                {
                    importEvent.UserType = UserHistoryType.Web;
                    importEvent.UserId = systemUser.UserId;
                }

                // The inner catch logs the failure together with the event payload, then rethrows.
                // The outer catch then reports it as a failed result.
                try
                {
                    await eventBus.PublishAsync(new ImportWebEvent(importEvent), true, cancellationToken);
                    ExceptionlessClient.Default.CreateFeatureUsage("[Publish] ImportWebEvent - valdaRia Web")
                        .AddTags(LogTagGroup.SendJsonFromModal)
                        .AddObject(importEvent, "importEvent")
                        .Submit();
                }
                catch (Exception ex)
                {
                    ex.ToExceptionless()
                      .AddTags(LogTagGroup.SendJsonFromModal)
                      .AddObject(importEvent, "importEvent")
                      .Submit();

                    throw;
                }
                return result;
            }
            catch (Exception ex)
            {
                ex.ToExceptionless()
                    .AddTags(LogTagGroup.SendJsonFromModal)
                    .AddObject(data, "data")
                    .Submit();
                // The caller sees only the exception message, while the full exception and the
                // original request data go to the log.
                result.ErrorMessage = ex.Message;
                result.Validate = false;
                return result;
            }
        }

    }
}
