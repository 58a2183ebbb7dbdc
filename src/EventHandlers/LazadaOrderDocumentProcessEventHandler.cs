/*
 * Handles a Lazada order webhook event by looking up the seller's integration setting. If that
 * setting and its first detail setting are active and carry platform and e-tax settings, it
 * fetches the order, its items and its transaction details with the platform access token. These
 * are converted to a standard import model, each document's line ids are renumbered, the model is
 * validated, and only documents marked valid are kept. The filtered model is passed to
 * DocumentImportPayment, which publishes it as an import event on the event bus unless no
 * documents remain. Setting and conversion problems and the import outcome are reported as
 * Exceptionless logs, while a null fetch result ends processing with console output only.
 */
using valdaRia.Core.Domain.EventHandlers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using EventBus.Abstractions;
using LinqKit;
using Microsoft.Extensions.DependencyInjection;

namespace valdaRia.Core.Generator.EventHandlers;

/// <summary>
/// Handles the Lazada order document processing flow triggered by a webhook event.
/// </summary>
public class LazadaOrderDocumentProcessEventHandler(
	IEventBus bus,
	IServiceScopeFactory serviceScopeFactory,
	ILazadaService lazadaService,
	IConvertorService convertorService,
	IValidationService validationService,
	ICompanyProfileRepository companyProfileRepository,
	ICompanyRepository companyRepository,
	ICoinService coinService)
	: IntegrationEventHandler(bus, serviceScopeFactory),
		IIntegrationEventHandler<LazadaOrderDocumentProcessEvent>
{
	/// <summary>
	/// These fields hold the primary-constructor services; the bus and scope factory go to the base
	/// IntegrationEventHandler, which exposes EventBus.
	/// </summary>
	private readonly ILazadaService _lazadaService = lazadaService;
	private readonly IConvertorService _convertorService = convertorService;
	private readonly IValidationService _validationService = validationService;
	private readonly ICoinService _coinService = coinService;
	private readonly ICompanyProfileRepository _companyProfileRepository = companyProfileRepository;
	private readonly ICompanyRepository _companyRepository = companyRepository;

	/// <summary>
	/// Publishes an ImportLazadaEvent wrapping the model with the SystemIntegration user type and
	/// returns true. It returns false without publishing when the model has no documents, so an
	/// order whose documents all failed validation is reported as a failed import. companyCode is
	/// only written to the console.
	/// </summary>
	private async Task<bool> DocumentImportPayment(string companyCode, DataImportModel importModel)
	{
		Console.WriteLine($"[Lazada] DocumentImportPayment started for companyCode: {companyCode}");

		// Documents are counted across all delivery models together; two delivery models with zero
		// documents each give false.
		if (importModel.DeliveryModels.SelectMany(it => it.Documents).Any() == false)
		{
			return false;
		}
		
		Console.WriteLine($"[Lazada] DocumentImportPayment proceeding to publish event for companyCode: {companyCode}");
		await EventBus.PublishAsync(
			new ImportLazadaEvent(new DataImportEventModel
			{
				Data = importModel,
				UserType = Domain.Models.Enums.UserHistoryType.SystemIntegration
			})
		);
		
		return true;
	}

	/// <summary>
	/// Builds a new two-item list of voucher type codes on each call.
	/// </summary>
	private static List<string> GetVoucherTypes()
	{
		return ["COLLECTIBLE_VOUCHER" , "CODE_VOUCHER"];
	}

	/// <summary>
	/// Handles the Lazada webhook event by fetching order data, converting, validating and importing to eTax.
	/// </summary>
	/// <param name="event">The Lazada order document process event containing webhook data.</param>
	/// <returns>A task representing the asynchronous operation.</returns>
	public async Task Handle(LazadaOrderDocumentProcessEvent @event)
	{
		var webhookModel = @event.Data;
		var realOrderData = webhookModel.Data;

		Console.WriteLine($"[Lazada] Received order document process event. Seller Id: {webhookModel.SellerId}, orderId {realOrderData.TradeOrderId}");

		var integrationSetting = await _lazadaService.GetLazadaIntegrationSettingAsync(webhookModel.SellerId);
		// Only the first integration detail setting is considered; the null-conditional chain
		// makes platformSetting and etaxSetting null when any level is missing, including when no
		// integration setting exists for the seller.
		var integrationDetailSetting = integrationSetting?.IntegrationDetailSettings.FirstOrDefault();
		var platformSetting = integrationDetailSetting?.PlatFormSetting;
		var etaxSetting = platformSetting?.EtaxInvoiceRequestSetting;

		Console.WriteLine($"[Lazada] IntegrationSetting IsActive: {integrationSetting?.IsActive}, IntegrationDetail IsActive: {integrationDetailSetting?.IsActive}");

		Console.WriteLine($"platformSetting: {integrationDetailSetting?.PlatFormSetting}, etaxSetting: {platformSetting?.EtaxInvoiceRequestSetting}");

		// A missing platform or e-tax setting ends handling with an error log and no calls to
		// Lazada.
		if (platformSetting is null || etaxSetting is null)
		{
			// No active integration detail setting found
			Exceptionless.ExceptionlessClientExtensions.CreateLog(
				Exceptionless.ExceptionlessClient.Default,
				$"[Lazada] No integration detail setting found. Seller Id: {webhookModel.SellerId}",
				Exceptionless.Logging.LogLevel.Error
			).AddObject(webhookModel, "Webhook event")
				.AddObject(integrationDetailSetting, "Integration detail")
				.AddTags(new[] { nameof(LazadaOrderDocumentProcessEvent), "Lazada", "Webhook" })
				.Submit();
		}
		else {

			// A non-null platformSetting can only come from non-null integrationSetting and
			// integrationDetailSetting, so they are dereferenced here without null checks.
			Console.WriteLine($"[Lazada 2] IntegrationSetting IsActive: {integrationSetting.IsActive}, IntegrationDetail IsActive: {integrationDetailSetting.IsActive}");

			// An inactive flag at either level ends handling with a warning tagged with the
			// company profile id, before any order data is fetched.
			if (integrationSetting.IsActive == false || integrationDetailSetting.IsActive == false)
			{
				// Integration setting is inactive
				Exceptionless.ExceptionlessClientExtensions.CreateLog(
					Exceptionless.ExceptionlessClient.Default,
					$"[Lazada] Integration setting is inactive. Seller Id: {webhookModel.SellerId}, companyId {etaxSetting.CompanyProfileId}",
					Exceptionless.Logging.LogLevel.Warn
				).AddObject(webhookModel, "Webhook event")
					.AddObject(integrationSetting, "Integration setting")
					.AddObject(integrationDetailSetting, "Integration detail")
					.AddTags(new[] { nameof(LazadaOrderDocumentProcessEvent), "Lazada", "Webhook", etaxSetting.CompanyProfileId.ToString() })
					.Submit();
			}
			else
			{
				Console.WriteLine($"[Lazada 3] Processing order document. Seller Id: {webhookModel.SellerId}, orderId {realOrderData.TradeOrderId}");

				//step 1
				var order = await _lazadaService.GetOrder(realOrderData.TradeOrderId, webhookModel.SellerId, platformSetting.AccessToken);

				if (order != null)
				{
					var orderItems = await _lazadaService.GetOrderItems(realOrderData.TradeOrderId, webhookModel.SellerId, platformSetting.AccessToken);
					Console.WriteLine($"[Lazada] Fetched order and order items. Seller Id: {webhookModel.SellerId}, orderId {realOrderData.TradeOrderId}, orderItems count: {orderItems?.Count}");

					if (orderItems != null)
					{
						// Transaction details are requested by order id and access token only,
						// without the seller id.
						var transactionDetails = await _lazadaService.GetTransacitonDetails(realOrderData.TradeOrderId, platformSetting.AccessToken);
						Console.WriteLine($"[Lazada] Fetched transaction details. Seller Id: {webhookModel.SellerId}, orderId {realOrderData.TradeOrderId}, transactionDetails count: {transactionDetails?.Count}");

						if (transactionDetails != null)
						{
							// The voucher stays null on this path; it is still passed to the
							// converter and attached to the final logs.
							Domain.Models.LazadaVoucher? voucher = null;

							//step 3
							var convertedModel = await _convertorService.ConvertStandardModel(
								new valdaRia.Domain.Core.Models.LazadaIntegrationSetting {
									CompanyProfileId = etaxSetting.CompanyProfileId.ToString(),
									DocumentType = etaxSetting.DocumentCode
								},
								order,
								orderItems,
								transactionDetails,
								voucher);

							if (convertedModel == null)
							{
								//Failed to convert model
								Exceptionless.ExceptionlessClientExtensions.CreateLog(
									Exceptionless.ExceptionlessClient.Default,
									$"[Lazada] Failed to convert to standard model. Seller Id: {webhookModel.SellerId}, orderId {realOrderData.TradeOrderId}, companyId {etaxSetting.CompanyProfileId}",
									Exceptionless.Logging.LogLevel.Error
								).AddObject(webhookModel, "Webhook event")
									.AddObject(integrationDetailSetting, "Integration detail")
									.AddObject(order, "order")
									.AddObject(orderItems, "orderItems")
									.AddObject(transactionDetails, "transactionDetails")
									.AddTags(new[] { nameof(LazadaOrderDocumentProcessEvent), "Lazada", "Webhook", etaxSetting.CompanyProfileId.ToString() })
									.Submit();
							}
							else
							{
								//Renumber order item line id
								convertedModel.DeliveryModels.SelectMany(it => it.Documents).ForEach(
									it =>
									{
										// The counter is declared inside the per-document lambda,
										// so numbering restarts for each document and follows the
										// current detail order: three details become "1", "2",
										// "3". Renumbering runs before validation, so the
										// validated and imported models carry the same line ids.
										var index = 1;
										it.Details.ForEach(
											c =>
											{
												c.IncludedSupplyChainTradeLineItem.LineId = $"{index}";
												index++;
											});
									});

								//step 4
								//Validate message
								var validation = await _validationService.Validation(convertedModel);

								// Documents are paired with validation items on both id and type
								// code, and a document with no matching item yields no feedback
								// entry. The query is deferred and re-evaluated for each document
								// in the filter below. A document is kept only when some entry
								// with the same id and type has Validate true. For example, a
								// delivery holding valid A and invalid B keeps only A, and a
								// delivery whose documents are all invalid or unmatched is
								// dropped. InputFileName and DateCycle are copied unchanged.
								var feedbackObject = convertedModel.DeliveryModels.SelectMany(it => it.Documents)
									.Join(validation.Items,
										doc => new
										{
											doc.Header.ExchangedDocument.Id,
											doc.Header.ExchangedDocument.TypeCode
										},
										item => new
										{
											Id = item.DocumentNo, TypeCode = item.DocumentType
										},
										(doc, item) => new LazadaFeedbackModel
										{
											DocumentNo = item.DocumentNo,
											DocumentType = item.DocumentType,
											Validate = item.Validate,
											ErrorMessage = item.ErrorMessage
										});

								// Filter invalid data out
								var newConvertedModel = new DataImportModel
								{
									DeliveryModels = convertedModel.DeliveryModels
										.Select(it => new DeliveryModel
										{
											eTaxNo = it.eTaxNo,
											DeliveryInfo = it.DeliveryInfo,
											RefDocumentNo = it.RefDocumentNo,
											Documents = it.Documents
												.Where(doc => feedbackObject.Any(obj => obj.DocumentNo == doc.Header.ExchangedDocument.Id && obj.DocumentType == doc.Header.ExchangedDocument.TypeCode && obj.Validate))
												.ToList()
										})
										.Where(it => it.Documents.Count > 0).ToList(),

									InputFileName = convertedModel.InputFileName,
									DateCycle = convertedModel.DateCycle
								};

								// The company profile comes from the e-tax setting's id, and the
								// tenant from the profile's TenantId; .Value throws when TenantId
								// is null, so the profile must have a tenant. The tenant's company
								// code is what DocumentImportPayment receives.
								var companyProfile = await _companyProfileRepository.GetByCompanyProfileId(etaxSetting.CompanyProfileId);
								var tenant = await _companyRepository.GetByGuid(companyProfile.TenantId.Value);

								Console.WriteLine($"[Lazada] Starting document import payment. Seller Id: {webhookModel.SellerId}, orderId {realOrderData.TradeOrderId}, companyId {etaxSetting.CompanyProfileId}");
								// A false result here means filtering left no documents, so
								// nothing was published.
								var importResult = await DocumentImportPayment(tenant.CompanyCode, newConvertedModel);

								Console.WriteLine($"[Lazada] Document import payment completed. Success: {importResult}. Seller Id: {webhookModel.SellerId}, orderId {realOrderData.TradeOrderId}, companyId {etaxSetting.CompanyProfileId}");
								// On failure an error log records the validation result, the
								// fetched Lazada data and the unfiltered converted model, so the
								// rejected documents can be inspected.
								if (!importResult)
								{
									Exceptionless.ExceptionlessClientExtensions.CreateLog(
										Exceptionless.ExceptionlessClient.Default,
										$"[Lazada] {nameof(LazadaOrderDocumentProcessEvent)} - process Seller Id {webhookModel.SellerId}. CompanyProfileId: {etaxSetting.CompanyProfileId}",
										Exceptionless.Logging.LogLevel.Error
									).AddObject(validation, "Validation")
										.AddObject(webhookModel, "webhookModel")
										.AddObject(order, "order")
										.AddObject(orderItems, "orderItems")
										.AddObject(transactionDetails, "transactionDetails")
										.AddObject(convertedModel, "convertedModel")
										.AddObject(voucher, "voucher")
										.AddTags([nameof(LazadaOrderDocumentProcessEvent)])
										.Submit();
								}
								else
								{
									// A successful import logs the same objects at Info level, so
									// every attempt that reaches the import step leaves an
									// Exceptionless entry.
									Exceptionless.ExceptionlessClientExtensions.CreateLog(
										Exceptionless.ExceptionlessClient.Default,
										$"[Lazada] {nameof(LazadaOrderDocumentProcessEvent)} - process Seller Id {webhookModel.SellerId}. CompanyProfileId {etaxSetting.CompanyProfileId}",
										Exceptionless.Logging.LogLevel.Info
									)
								   .AddObject(validation, "Validation")
								   .AddObject(webhookModel, "webhookModel")
								   .AddObject(order, "order")
								   .AddObject(orderItems, "orderItems")
								   .AddObject(transactionDetails, "transactionDetails")
								   .AddObject(convertedModel, "convertedModel")
								   .AddObject(voucher, "voucher")
								   .AddTags([nameof(LazadaOrderDocumentProcessEvent)])
								   .Submit();
								}
							}
						}
					}
				}
			}
		}
	}
}
