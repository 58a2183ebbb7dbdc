/*
 * Pulls tax invoices from FlowAccount for every integration setting scheduled at the event's hour,
 * then converts, validates, pays for and forwards them for import. Handle walks the settings one
 * at a time. A bad profile code, missing token, empty invoice list, null conversion or no valid
 * documents ends work for that setting only. QueryFlowAccountTaxInvoices pages through the remote
 * API and returns an empty list on any error. DocumentImportPayment charges through the coin
 * service and publishes an ImportFlowAccountEvent unless payment reports failure, and one summary
 * with the elapsed time is logged after all settings.
 */
using AutoMapper;
using EventBus.Abstractions;
using EventBus.Events;
using valdaRia.Core.Domain.EventHandlers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using Exceptionless;
using Exceptionless.Logging;
using FluentValidation;
using LinqKit;
using Mapster;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Polly;
using Polly.CircuitBreaker;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using ZonedDateTime;
using GeneratorViewModels = valdaRia.Core.Generator.ViewModels;

namespace valdaRia.Core.Generator.EventHandlers
{
    public class FlowAccountConsumerEventHandler(IEventBus eventBus,
        IServiceScopeFactory serviceScopeFactory,
        IHttpClientFactory httpClientFactory,
        ICoinService coinService,
        IConvertorService convertorService,
        IFlowAccountIntegrationService flowAccountIntegrationService,
        IValidationService validationService,
        IConfigurationRepository configurationRepository,
        IJobTaskDetailV2Repository jobTaskDetailV2Repository)
        : IntegrationEventHandler(eventBus, serviceScopeFactory),
          IIntegrationEventHandler<FlowAccountConsumerEvent>
    {
        private readonly IEventBus _eventBus = eventBus;
        private readonly IHttpClientFactory _httpClientFactory = httpClientFactory;
        private readonly ICoinService _coinService = coinService;
        private readonly IConvertorService _convertorService = convertorService;
        private readonly IFlowAccountIntegrationService _flowAccountIntegrationService = flowAccountIntegrationService;
        private readonly IValidationService _validationService = validationService;
        private readonly IConfigurationRepository _configurationRepository = configurationRepository;
        private readonly IJobTaskDetailV2Repository _jobTaskDetailV2Repository = jobTaskDetailV2Repository;

        /// <summary>
        /// The three counters accumulate across all settings and feed the single summary log at the
        /// end; exceptions thrown by the conversion, validation or payment calls are not caught
        /// here, so they end the run before that log.
        /// </summary>
        public async Task Handle(FlowAccountConsumerEvent @event)
        {
            var hour = @event.Hour;
            var sw = Stopwatch.StartNew();

            var totalCount = 0;
            var validateFailedCount = 0;
            var paymentFailedCount = 0;

            var integrationSettings = await _flowAccountIntegrationService.GetCronSettingFromCore(hour);
            foreach (var setting in integrationSettings)
            {
                // The profile code must be exactly 11 characters because its first 7 become the
                // company code charged below; for example ABCDEFGHIJK yields ABCDEFG.
                if (string.IsNullOrWhiteSpace(setting.CompanyProfileCode) || setting.CompanyProfileCode.Length != 11)
                {
                    ExceptionlessClient.Default.CreateFeatureUsage($"{nameof(FlowAccountConsumerEvent)} - [FAILED] CompanyProfileId: {setting.CompanyProfileCode} - Invalid Company Profile Code")
                        .AddTags(LogTagGroup.FlowAccountEventConsumer)
                        .Submit();
                    continue;
                }

                var companyCode = setting.CompanyProfileCode[..7];
                // Each setting requests its own token with its own client credentials.
                var accessTokenResponse = await _flowAccountIntegrationService.GetAccessToken(setting.ClientId, setting.ClientSecret);
                if (accessTokenResponse is null || string.IsNullOrEmpty(accessTokenResponse.AccessToken))
                {
                    ExceptionlessClient.Default.CreateFeatureUsage($"{nameof(FlowAccountConsumerEvent)} - [FAILED] CompanyProfileId: {setting.CompanyProfileCode} - Failed to fetch access token")
                        .AddTags(LogTagGroup.FlowAccountEventConsumer)
                        .Submit();
                    continue;
                }

                var flowAccountInvoices = await QueryFlowAccountTaxInvoices(accessTokenResponse.AccessToken);
                // An empty list also comes back when the query failed or the page size setting
                // could not be read, so this SKIPPED entry can cover a failed query.
                if (flowAccountInvoices.Count == 0)
                {
                    ExceptionlessClient.Default.CreateFeatureUsage($"{nameof(FlowAccountConsumerEvent)} - [SKIPPED] CompanyProfileId: {setting.CompanyProfileCode} - No tax invoices to process")
                        .AddTags(LogTagGroup.FlowAccountEventConsumer)
                        .Submit();
                    continue;
                }

                // A null conversion skips the setting without any log entry.
                var convertedModel = await _convertorService.ConvertStandardModel(setting, flowAccountInvoices, CancellationToken.None);
                if (convertedModel is null)
                    continue;

                // Set item number
                convertedModel.DeliveryModels.SelectMany(it => it.Documents)
                    .ForEach(it => 
                    { 
                        // The counter lives inside the per-document lambda, so numbering restarts
                        // for each document; three details get LineIds 1, 2 and 3, assigned before
                        // validation runs.
                        var index = 1;
                        it.Details.ForEach(c => c.IncludedSupplyChainTradeLineItem.LineId = $"{index++}");
                    });

                // Validation
                var validationResult = await _validationService.Validation(convertedModel);
                // Documents pair with validation results by value equality of the (Id, TypeCode)
                // tuple; a document with no matching result gets no feedback entry and is later
                // dropped. The query is deferred, so each Count and Any below re-runs the join.
                var feedbackObject = convertedModel.DeliveryModels.SelectMany(it => it.Documents)
                    .Join(validationResult.Items,
                        doc => new System.Tuple<string, string>(doc.Header.ExchangedDocument.Id, doc.Header.ExchangedDocument.TypeCode),
                        item => new System.Tuple<string, string>(item.DocumentNo, item.DocumentType),
                        (doc, item) => new GeneratorViewModels.FlowAccountImportFeedbackModel
                        {
                            DocumentNo = item.DocumentNo,
                            DocumentType = item.DocumentType,
                            Validate = item.Validate,
                            ErrorMessage = item.ErrorMessage
                        });

                // Only matched documents that failed are counted; unmatched documents are counted
                // nowhere.
                validateFailedCount += feedbackObject.Count(it => it.Validate == false);

                // Keeps only documents with a matching feedback entry marked valid, drops delivery
                // models left empty, and copies only the listed properties.
                var validInvoices = new DataImportModel
                {
                    DeliveryModels = convertedModel.DeliveryModels
                        .Select(it => new DeliveryModel
                        {
                            eTaxNo = it.eTaxNo,
                            DeliveryInfo = it.DeliveryInfo,
                            RefDocumentNo = it.RefDocumentNo,
                            Documents = it.Documents.Where(doc => feedbackObject.Any(obj => obj.DocumentNo == doc.Header.ExchangedDocument.Id
                                                                                         && obj.DocumentType == doc.Header.ExchangedDocument.TypeCode
                                                                                         && obj.Validate == true)).ToList()
                        })
                        .Where(it => it.Documents.Count > 0)
                        .ToList(),
                    InputFileName = convertedModel.InputFileName,
                    DateCycle = convertedModel.DateCycle
                };

                // With no valid document the setting is skipped before payment and adds nothing to
                // totalCount.
                var count = validInvoices.DeliveryModels.Sum(it => it.Documents.Count);
                if (count == 0)
                    continue;

                // Process Payment
                var isOk = await DocumentImportPayment(companyCode, validInvoices);
                // A failed payment marks every valid document of the setting as failed, yet
                // totalCount still includes them.
                if (isOk == false)
                    paymentFailedCount += count;
                totalCount += count;
            }

            sw.Stop();
            ExceptionlessClient.Default.CreateFeatureUsage($"{nameof(FlowAccountConsumerEvent)} - process {totalCount} documents (failed: validate {validateFailedCount}, payment {paymentFailedCount}), execution time: {sw.Elapsed.TotalSeconds}s")
                .AddTags(LogTagGroup.FlowAccountEventConsumer)
                .Submit();
        }

        /// <summary>
        /// Returns false without charging when there are no documents. CalculateAndPay reports
        /// failure as -1, which is logged and returns false; any other amount counts as success,
        /// and the whole model is published with the FlowAccount user type.
        /// </summary>
        private async Task<bool> DocumentImportPayment(string companyCode, DataImportModel importModel)
        {
            var documents = importModel.DeliveryModels.SelectMany(it => it.Documents).ToList();
            if (documents.Any() == false)
                return false;

            // Processing Payment
            var paymentIsOk = await _coinService.CalculateAndPay(companyCode, importModel, "ImportFlowAccount");
            if (paymentIsOk == decimal.MinusOne)
            {
                ExceptionlessClient.Default.CreateLog($"{nameof(FlowAccountConsumerEvent)}", $"Event skipped from payment failure - {companyCode}", LogLevel.Info)
                    .AddTags(LogTagGroup.FlowAccountEventConsumer)
                    .Submit();
                return false;
            }
            else
            {
                var importFlowAccountEvent = new ImportFlowAccountEvent(new DataImportEventModel()
                {
                    Data = importModel,
                    UserType = UserHistoryType.FlowAccount
                });
                await EventBus.PublishAsync(importFlowAccountEvent);
                return true;
            }
        }

        /// <summary>
        /// Fetches invoices dated from yesterday through today per ZonedDateTimeHelper, formatted
        /// yyyy-MM-dd, with the token set as a default bearer header on the named client. An
        /// unparsable page size logs an error and returns empty, and any exception while requesting
        /// or parsing is logged and also returns empty, discarding pages already collected.
        /// </summary>
        private async Task<List<FlowAccountTaxInvoice>> QueryFlowAccountTaxInvoices(string accessToken)
        {
            try
            {
                var flowAccountTaxInvoices = new List<FlowAccountTaxInvoice>();

                var flowAccountClient = _httpClientFactory.CreateClient("FlowAccountClient");
                flowAccountClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                int totalDocument;
                var startDate = ZonedDateTimeHelper.Now.AddDays(-1).ToString("yyyy-MM-dd");
                var endDate = ZonedDateTimeHelper.Now.ToString("yyyy-MM-dd");

                var currentPage = 0;
                if (!int.TryParse(await _configurationRepository.GetValueByIdAsync(ConfigType.FlowAccountConsumerEvent_PageSize), out var pageSize))
                {
                    ExceptionlessClient.Default.CreateLog($"{nameof(FlowAccountConsumerEvent)}", "Failed to fetch configuration", LogLevel.Error)
                        .AddTags(LogTagGroup.FlowAccountEventConsumer)
                        .Submit();
                    return [];
                }

                // Pages start at 1 and continue while currentPage times pageSize is below the
                // total; with page size 20 and total 45, pages 1, 2 and 3 are read because 20 and
                // 40 are below 45 and 60 is not.
                do
                {
                    currentPage++;

                    var query = HttpUtility.ParseQueryString(string.Empty);
                    query["currentPage"] = currentPage.ToString();
                    query["pageSize"] = pageSize.ToString();
                    query["range"] = "5";
                    query["startDate"] = startDate;
                    query["endDate"] = endDate;
                    string queryString = query.ToString();

                    var response = await flowAccountClient.GetAsync("tax-invoices?" + queryString);

                    // The body is parsed whatever the response status, so an error response
                    // surfaces through the catch below.
                    var content = await response.Content.ReadAsStringAsync();
                    var flowAccountResponse = JObject.Parse(content).ToObject<FlowAccountResponseModel>();

                    // The total is re-read every page and the last value drives the loop; if it
                    // cannot be parsed the loop stops without adding that page's items.
                    if (!int.TryParse(flowAccountResponse.Data.TotalDocument, out totalDocument))
                        break;
                    // Only status "9" invoices are kept, but paging follows the total of all
                    // documents, so every page is still read.
                    flowAccountTaxInvoices.AddRange(flowAccountResponse.Data.List.Where(it => it.Status == "9"));
                } while (currentPage * pageSize < totalDocument);

                return flowAccountTaxInvoices;
            }
            catch (Exception ex)
            { 
                ex.ToExceptionless()
                    .AddTags(LogTagGroup.FlowAccountEventConsumer)
                    .Submit();
                return [];
            }
        }
    }
}
