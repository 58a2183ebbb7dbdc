/*
 * Turns webhook integration settings into initial webhook activity records for a batch of imported
 * data. Each active detail setting has its JSON platform setting deserialized and checked for a
 * URL and at least one event. The first delivery must also carry an eTax number. Only then is one
 * "document.init" activity stored, with the company code taken from the delivery's template token.
 * Failures for one detail setting are reported to Exceptionless and do not stop the others.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Models;
using Exceptionless;
using Microsoft.Extensions.Logging;
using ZonedDateTime;

namespace valdaRia.Core.Generator.Services
{
    public class WebhookActivityInitializationService : IWebhookActivityInitializationService
    {
        private readonly IWebHookActivityRepository _webhookActivityRepository;
        private readonly ITemplateTokenRepository _templateTokenRepository;

        public WebhookActivityInitializationService(
            IWebHookActivityRepository webHookActivityRepository,
            ITemplateTokenRepository templateTokenRepository)
        {
            _webhookActivityRepository = webHookActivityRepository;
            _templateTokenRepository = templateTokenRepository;
        }

        /// <summary>
        /// A null or empty settings list does nothing, and settings that are null or have no detail
        /// settings are skipped.
        /// </summary>
        public async Task InitializeWebhookActivitiesAsync(List<IntegrationSettingViewModel> webhookSettings, DataImportModel data)
        {
            if (webhookSettings == null || !webhookSettings.Any())
            {
                return;
            }

            foreach (var setting in webhookSettings)
            {
                if (setting?.IntegrationDetailSettings != null && setting.IntegrationDetailSettings.Any())
                {
                    foreach (var detailSetting in setting.IntegrationDetailSettings)
                    {
                        // Details are processed one after another, so repository writes happen in
                        // list order.
                        await ProcessDetailSettingAsync(detailSetting, data);
                    }
                }
            }
        }

        private async Task ProcessDetailSettingAsync(IntegrationDetailSettingDto detailSetting, DataImportModel data)
        {
            if (!detailSetting.IsActive || string.IsNullOrEmpty(detailSetting.JsonPlatformSetting))
            {
                return;
            }

            // Deserialization, the repository calls and the module-id parse all run inside this
            // try. Any exception they raise is logged with the raw JSON and swallowed.
            try
            {
                var platformSetting = JsonConvert.DeserializeObject<PlatformSettingViewModel>(detailSetting.JsonPlatformSetting);

                if (!IsValidPlatformSetting(platformSetting))
                {
                    return;
                }

                // Only the first delivery model is used for every detail setting, so each
                // qualifying detail setting yields exactly one activity regardless of how many
                // deliveries the batch has.
                var firstDelivery = data.DeliveryModels?.FirstOrDefault();
                if (!IsValidDelivery(firstDelivery))
                {
                    return;
                }

                await CreateWebhookActivityAsync(detailSetting, platformSetting, firstDelivery);
            }
            catch (Exception ex)
            {
                LogWebhookSettingsError(ex, detailSetting.JsonPlatformSetting);
            }
        }

        private static bool IsValidPlatformSetting(PlatformSettingViewModel platformSetting)
        {
            // The URL is checked first so that a null platformSetting short-circuits before its
            // Events are read.
            return !string.IsNullOrEmpty(platformSetting?.WebHookUrl) &&
                   platformSetting.Events != null &&
                   platformSetting.Events.Any();
        }

        private static bool IsValidDelivery(DeliveryModel delivery)
        {
            return delivery != null && !string.IsNullOrEmpty(delivery.eTaxNo);
        }

        private async Task CreateWebhookActivityAsync(
            IntegrationDetailSettingDto detailSetting,
            PlatformSettingViewModel platformSetting,
            DeliveryModel firstDelivery)
        {
            // The record starts with an empty DocumentNo, a retry count of zero and IsSuccess
            // false. Its IsActive flag comes from the webhook module entry, not from the detail
            // setting's own IsActive.
            var isWebhookActive = GetWebhookActiveStatus(detailSetting);
            var companyCode = await GetCompanyCodeAsync(firstDelivery);
            // Only the events list is stored, serialized as JSON with Newtonsoft.
            var eventsJson = JsonConvert.SerializeObject(platformSetting.Events);

            await _webhookActivityRepository.AddAsync(new WebHookActivity
            {
                EtaxNo = firstDelivery.eTaxNo,
                DocumentNo = "",
                WebhookUrl = platformSetting.WebHookUrl,
                CompanyCode = companyCode,
                EventsJson = eventsJson,
                EventType = "document.init",
                RetryCount = 0,
                IsActive = isWebhookActive,
                IsSuccess = false,
                DateCreated = ZonedDateTimeHelper.Now
            });

            LogWebhookInitialization(firstDelivery, platformSetting, companyCode);
        }

        /// <summary>
        /// This returns true only when the detail setting has a module entry whose ModuleId equals
        /// Modules.Webhook parsed as an int and that entry is active. It returns false when the
        /// module list is null or has no matching entry.
        /// </summary>
        private static bool GetWebhookActiveStatus(IntegrationDetailSettingDto detailSetting)
        {
            var webhookModuleId = int.Parse(Modules.Webhook);
            var webhookDetail = detailSetting.IntegrationModuleDetailSettings
                ?.FirstOrDefault(m => m.ModuleId == webhookModuleId);

            return webhookDetail?.IsActive ?? false;
        }

        private async Task<string> GetCompanyCodeAsync(DeliveryModel delivery)
        {
            // Without a template token on the delivery the company code is null, and the same
            // happens when the repository finds no template for the token. The activity is still
            // stored in both cases.
            var token = delivery.DeliveryInfo?.TemplateToken;
            if (string.IsNullOrWhiteSpace(token))
            {
                return null;
            }

            var templateToken = await _templateTokenRepository.GetByToken(token);
            return templateToken?.CompanyCode;
        }

        private static void LogWebhookInitialization(
            DeliveryModel delivery,
            PlatformSettingViewModel platformSetting,
            string companyCode)
        {
            // This is recorded as a feature-usage event rather than an error, and it carries the
            // eTax number, URL, event count and company code.
            ExceptionlessClient.Default.CreateFeatureUsage("[SendJson] Init WebHookActivity setting")
                .SetMessage("Initialized webhook activity setting record for batch")
                .AddObject(delivery.eTaxNo, "etaxNo")
                .AddObject(platformSetting.WebHookUrl, "webhookUrl")
                .AddObject(platformSetting.Events.Count, "eventCount")
                .AddObject(companyCode, "companyCode")
                .AddTags("WebhookInit")
                .Submit();
        }

        private static void LogWebhookSettingsError(Exception ex, string jsonPlatformSetting)
        {
            // The original exception is submitted with the unparsed platform-setting JSON
            // attached, so the failing input can be inspected.
            ex.ToExceptionless()
                .SetMessage("Failed to parse webhook settings or init WebHookActivity")
                .AddObject(jsonPlatformSetting, "jsonPlatformSetting")
                .AddTags("WebhookSettingsParseError")
                .Submit();
        }
    }
}
