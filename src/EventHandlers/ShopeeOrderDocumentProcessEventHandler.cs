/*
 * Turns one Shopee order webhook into paid e-tax document imports. It looks up the shop's
 * integration setting, fetches the order detail and buyer invoice info, converts them into a
 * standard import model, validates that model, and keeps only the documents that pass.
 * DocumentImportPayment then charges coins and publishes ImportShopeeEvent. A missing setting,
 * inactive setting, missing order or missing invoice info is logged to Exceptionless and ends the
 * handler without throwing, and the final outcome is logged at Error or Info level.
 */
using valdaRia.Core.Domain.EventHandlers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Domain.Core.Models;
using EventBus.Abstractions;
using LinqKit;
using Microsoft.Extensions.DependencyInjection;
using Exceptionless;

namespace valdaRia.Core.Generator.EventHandlers;

public class ShopeeOrderDocumentProcessEventHandler : IntegrationEventHandler,
    IIntegrationEventHandler<ShopeeOrderDocumentProcessEvent>
{
    private readonly IShopeeService _shopeeService;
    private readonly IConvertorService _convertorService;
    private readonly IValidationService _validationService;
    private readonly ICompanyProfileRepository _companyProfileRepository;
    private readonly ICompanyRepository _companyRepository;
    private readonly ICoinService _coinService;

    /// <summary>
    /// bus and serviceScopeFactory go to the base class, whose EventBus property
    /// DocumentImportPayment later uses to publish the import event.
    /// </summary>
    public ShopeeOrderDocumentProcessEventHandler(
        IEventBus bus,
        IServiceScopeFactory serviceScopeFactory,
        IShopeeService shopeeService,
        IConvertorService convertorService,
        IValidationService validationService,
        ICompanyProfileRepository companyProfileRepository,
        ICompanyRepository companyRepository,
        ICoinService coinService)
        : base(bus, serviceScopeFactory)
    {
        _shopeeService = shopeeService;
        _convertorService = convertorService;
        _validationService = validationService;
        _companyProfileRepository = companyProfileRepository;
        _companyRepository = companyRepository;
        _coinService = coinService;
    }

    public async Task Handle(ShopeeOrderDocumentProcessEvent @event)
    {
        var webhook = @event.Data;
        var webhookData = webhook.Data;
        var integrationSetting = await _shopeeService.GetShopeeIntegrationSettingAsync(webhook.ShopId);
        // Only the first detail setting is used. If integrationSetting is null, the
        // null-conditional chain leaves both integrationDetailSetting and platform null, so the
        // guard below catches that case too.
        var integrationDetailSetting = integrationSetting?.IntegrationDetailSettings.FirstOrDefault();
        var platform = integrationDetailSetting?.PlatFormSetting?.EtaxInvoiceRequestSetting;
        // platform may still be null inside this branch, so the company tag is read with a
        // null-conditional.
        if (integrationDetailSetting is null || platform is null)
        {
            Exceptionless.ExceptionlessClient.Default.CreateLog(
                    $"No integration detail setting found. shopId {webhook.ShopId}",
                    Exceptionless.Logging.LogLevel.Error)
                .AddObject(webhook, "Webhook event")
                .AddObject(integrationDetailSetting, "Integration detail")
                .AddTags("ShopeeOrderDocumentProcessEvent", "Shopee", "Webhook", platform?.CompanyProfileId.ToString())
                .Submit();
            return;
        }

        // integrationSetting is non-null here because integrationDetailSetting came from it. Both
        // the parent setting and its detail must be active to continue.
        if (!integrationSetting.IsActive || !integrationDetailSetting.IsActive)
        {
            Exceptionless.ExceptionlessClient.Default.CreateLog(
                    $"[Shopee] Integration setting is inactive. Seller Id: {webhook.ShopId}, companyId {platform.CompanyProfileId}",
                    Exceptionless.Logging.LogLevel.Warn)
                .AddObject(webhook, "Webhook event")
                .AddObject(integrationSetting, "Integration setting")
                .AddObject(integrationDetailSetting, "Integration detail")
                .AddTags("ShopeeOrderDocumentProcessEvent", "Shopee", "Webhook", platform.CompanyProfileId.ToString())
                .Submit();
            return;
        }

        // The order number is sent as a one-element collection. The same shop access token and
        // setting are reused for the buyer invoice call below.
        var getOrderDetail = await _shopeeService.GetOrderDetailAsync(
            [webhookData.OrderId],
            integrationDetailSetting.PlatFormSetting.ShopAccessToken,
            webhook.ShopId,
            integrationSetting
        );
        if (getOrderDetail is null)
        {
            Exceptionless.ExceptionlessClient.Default.CreateLog(
                    $"No order detail found. shopId {webhook.ShopId}, order_sn {webhookData.OrderId}, companyId {platform.CompanyProfileId}",
                    Exceptionless.Logging.LogLevel.Error)
                .AddObject(webhook, "Webhook event")
                .AddObject(integrationDetailSetting, "Integration detail")
                .AddTags("ShopeeOrderDocumentProcessEvent", "Shopee", "Webhook", platform.CompanyProfileId.ToString())
                .Submit();
            return;
        }

        var getShopeeBuyerInvoiceInfo = await _shopeeService.GetBuyerInvoiceInfo([webhookData.OrderId],
            integrationDetailSetting.PlatFormSetting.ShopAccessToken, webhook.ShopId, integrationSetting);
        if (getShopeeBuyerInvoiceInfo is null)
        {
            Exceptionless.ExceptionlessClient.Default.CreateLog(
                    $"No buyer invoice info found. shopId {webhook.ShopId}, order_sn {webhookData.OrderId}, companyId {platform.CompanyProfileId}",
                    Exceptionless.Logging.LogLevel.Error)
                .AddObject(webhook, "Webhook event")
                .AddObject(integrationDetailSetting, "Integration detail")
                .AddTags("ShopeeOrderDocumentProcessEvent", "Shopee", "Webhook", platform.CompanyProfileId.ToString())
                .Submit();
            return;
        }

        // Only CompanyProfileId and DocumentType are set on the setting handed to the convertor.
        // CancellationToken.None means this handler never cancels the conversion.
        var documentModel = await _convertorService.ConvertStandardModel(new ShopeeIntegrationSetting
        {
            CompanyProfileId = platform.CompanyProfileId.ToString(),
            DocumentType = platform.DocumentCode,
        }, getOrderDetail, getShopeeBuyerInvoiceInfo, CancellationToken.None);

        // Line items are renumbered before validation, so validation sees sequential LineIds. For
        // example, a document with three details gets "1", "2" and "3".
        documentModel.DeliveryModels
            .SelectMany(it => it.Documents)
            .ForEach(it =>
            {
                // The counter is declared inside the per-document lambda, so numbering restarts at
                // 1 for every document instead of running across documents.
                var i = 1;
                it.Details.ForEach(c =>
                {
                    c.IncludedSupplyChainTradeLineItem.LineId = $"{i}";
                    i++;
                });
            });
        var validationObject = await _validationService.Validation(documentModel);
        // Documents are paired with validation items on the composite key (document Id, type
        // code). A document with no matching item produces no feedback and is filtered out below.
        // Two items with the same key give two feedback entries. This is a deferred query, so it
        // is re-run by each Any call in the filter that follows.
        var feedbackObject = documentModel.DeliveryModels
            .SelectMany(it => it.Documents)
            .Join(validationObject.Items, doc => new
            {
                DocumentNo = doc.Header.ExchangedDocument.Id,
                DocumentType = doc.Header.ExchangedDocument.TypeCode,
            }, item => new
            {
                DocumentNo = item.DocumentNo,
                DocumentType = item.DocumentType,
            }, (doc, item) => new ShopeeFeedbackModel()
            {
                DocumentNo = item.DocumentNo,
                DocumentType = item.DocumentType,
                Validate = item.Validate,
                ErrorMessage = item.ErrorMessage,
            });

        // Each delivery is rebuilt with only the documents that have a feedback entry where
        // Validate is true. Deliveries left empty are dropped. For example, a delivery holding
        // valid A and invalid B keeps only A, while one holding only B disappears.
        var validatedModel = new DataImportModel
        {
            DeliveryModels = documentModel.DeliveryModels
                .Select(it => new DeliveryModel
                {
                    eTaxNo = it.eTaxNo,
                    DeliveryInfo = it.DeliveryInfo,
                    RefDocumentNo = it.RefDocumentNo,
                    Documents = it.Documents
                        .Where(doc => feedbackObject.Any(obj => obj.DocumentNo == doc.Header.ExchangedDocument.Id && obj.DocumentType == doc.Header.ExchangedDocument.TypeCode && obj.Validate))
                        .ToList()
                })
                .Where(it => it.Documents.Count > 0)
                .ToList(),
            InputFileName = documentModel.InputFileName,
            DateCycle = documentModel.DateCycle
        };

        var companyProfile = await _companyProfileRepository.GetByCompanyProfileId(platform.CompanyProfileId);
        // The explicit cast to Guid requires companyProfile.TenantId to hold a value. The company
        // found through it supplies the code that coins are charged against.
        var company = await _companyRepository.GetByGuid((Guid)companyProfile.TenantId);

        // A false result covers both "nothing passed validation" and "payment failed", and both
        // are logged at Error level with the validation result. Success is logged at Info level.
        if (!await DocumentImportPayment(company.CompanyCode, validatedModel))
        {
            Exceptionless.ExceptionlessClient.Default
                .CreateLog(
                    $"{nameof(ShopeeOrderDocumentProcessEvent)} - process shopId {webhook.ShopId}. {platform.CompanyProfileId}",
                    Exceptionless.Logging.LogLevel.Error)
                .AddObject(validationObject, "Validation")
                .AddObject(webhookData, "webhookData")
                .AddTags(nameof(ShopeeOrderDocumentProcessEvent))
                .Submit();
        }
        else
        {
            Exceptionless.ExceptionlessClient.Default
                .CreateLog(
                    $"{nameof(ShopeeOrderDocumentProcessEvent)} - process shopId {webhook.ShopId}. {platform.CompanyProfileId}",
                    Exceptionless.Logging.LogLevel.Info)
                .AddObject(validationObject, "Validation")
                .AddObject(webhookData, "webhookData")
                .AddTags(nameof(ShopeeOrderDocumentProcessEvent))
                .Submit();
        }
    }

    /// <summary>
    /// Returns false without charging anything when no document survived validation. Otherwise it
    /// charges coins under the "ImportShopee" key and publishes the import. It returns true only
    /// after publishing.
    /// </summary>
    private async Task<bool> DocumentImportPayment(string companyCode, DataImportModel importModel)
    {
        if (importModel.DeliveryModels.SelectMany(it => it.Documents).Any() == false)
        {
            return false;
        }

        // A result of -1 is treated as a payment failure. Any other value counts as success.
        var result = await _coinService.CalculateAndPay(companyCode, importModel, "ImportShopee");
        if (result == -1)
        {
            ExceptionlessClient.Default.CreateLog("DataImportEventModel", $"Event skipped from payment failure - {companyCode}", Exceptionless.Logging.LogLevel.Info)
                .AddTags(LogTagGroup.FlowAccountEventConsumer).Submit();
            return false;
        }

        // Publishing happens only after CalculateAndPay succeeds, so skipped or unpaid imports are
        // never sent on. UserType records the Shopee webhook as the source.
        await EventBus.PublishAsync(new ImportShopeeEvent(new()
        {
            Data = importModel,
            UserType = UserHistoryType.ShopeeWebhook
        }));

        return true;
    }
}
