/*
 * Takes a batch of change notifications and groups the non-deleted ones by subscription and client
 * state. For each group it finds the matching integration scenario, gets an access token, fetches
 * the referenced sales invoices over HTTP and converts them to an import model. It then removes
 * documents already recorded, charges for the rest and publishes an import event. A group that
 * fails any step is logged with its notifications and skipped, so the remaining groups still run.
 * A final usage record reports the batch size and the elapsed time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using valdaRia.Core.Domain.EventHandlers;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Models;
using EventBus.Abstractions;
using Exceptionless;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace valdaRia.Core.Generator.EventHandlers;

public class D365ConsumerEventHandler : IntegrationEventHandler, IIntegrationEventHandler<D365ConsumerEvent>
{
    private readonly IEventBus _eventBus;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ID365IntegrationScenarioService _d365IntegrationScenarioService;
    private readonly IConvertorService _convertorService;
    private readonly ICoinService _coinService;
    private readonly ID365IntegrationScenarioRepository _d365IntegrationScenarioRepository;
    private readonly IJobTaskDetailV2Repository _jobTaskDetailV2Repository;

    public D365ConsumerEventHandler(IEventBus eventBus,
                                    IServiceScopeFactory serviceScopeFactory,
                                    IHttpClientFactory httpClientFactory,
                                    ID365IntegrationScenarioService d365IntegrationScenarioService,
                                    IConvertorService convertorService,
                                    ICoinService coinService, 
                                    ID365IntegrationScenarioRepository d365IntegrationScenarioRepository,
                                    IJobTaskDetailV2Repository jobTaskDetailV2Repository) : base(eventBus, serviceScopeFactory)
    {
        _eventBus = eventBus;
        _httpClientFactory = httpClientFactory;
        _d365IntegrationScenarioService = d365IntegrationScenarioService;
        _convertorService = convertorService;
        _coinService = coinService;
        _d365IntegrationScenarioRepository = d365IntegrationScenarioRepository;
        _jobTaskDetailV2Repository = jobTaskDetailV2Repository;
    }

    public async Task Handle(D365ConsumerEvent @event)
    {
        var sw = Stopwatch.StartNew();

        var request = @event.data;

        // Builds one entry per distinct SubscriptionId/ClientState pair among non-deleted
        // notifications; for example, notifications with pairs (A,x), (A,x) and (B,y) give two
        // groups.
        var subscriptions = request.Value.Where(it => it.ChangeType != "deleted")
                                         .Select(it => new { it.SubscriptionId, it.ClientState })
                                         .GroupBy(it => new { it.SubscriptionId, it.ClientState })
                                         .Select(it => new { it.Key.SubscriptionId, it.Key.ClientState })
                                         .Distinct()
                                         .ToList();

        foreach (var group in subscriptions)
        {
            // The decrypted client state is used only for the scenario lookup, while notifications
            // are still matched to the group by the encrypted value.
            var decryptedClientState = EncryptionHelper.Decrypt(group.ClientState);
            // Collects this group's notifications, again leaving out deleted ones, so they can be
            // queried and attached to every log entry for the group.
            var groupEvents = request.Value.Where(it => it.ChangeType != "deleted" && it.SubscriptionId == group.SubscriptionId && it.ClientState == group.ClientState)
                                           .ToList();
            
            var scenario = await _d365IntegrationScenarioRepository.GetBySubscription(group.SubscriptionId, decryptedClientState);
            // When no scenario matches the subscription and decrypted state, the group is logged
            // and skipped, and later groups are still processed.
            if (scenario == null)
            {
                ExceptionlessClient.Default
                 .CreateFeatureUsage($"{nameof(D365ConsumerEvent)} - [FAILED] subscriptionId: {group.SubscriptionId} - Active scenario is not found")
                 .AddObject(groupEvents, "groupEvents")
                 .AddTags(LogTagGroup.D365BCEventConsumer)
                 .Submit();
                continue;
            }

            D365AuthResponseModel accessToken = await _d365IntegrationScenarioService.GetAccessTokenAsync(scenario);
            // A null response and an empty token string are both treated as failure to
            // authenticate.
            if (accessToken == null || string.IsNullOrEmpty(accessToken.AccessToken))
            {
                ExceptionlessClient.Default
                 .CreateFeatureUsage($"{nameof(D365ConsumerEvent)} - [FAILED] subscriptionId: {group.SubscriptionId} - Failed to fetch access token")
                 .AddObject(groupEvents, "groupEvents")
                 .AddTags(LogTagGroup.D365BCEventConsumer)
                 .Submit();
                continue;
            }

            var invoices = await this.QueryD365Invoices(groupEvents, accessToken.AccessToken);
            // The list is empty when every request failed, returned no invoice matching the
            // Open/Paid filter, or had no Id, so there is nothing to convert.
            if (invoices.Count == 0)
            {
                ExceptionlessClient.Default
                 .CreateFeatureUsage($"{nameof(D365ConsumerEvent)} - [SKIPPED] subscriptionId: {group.SubscriptionId} - No invoice with type Open/Paid to process")
                 .AddObject(groupEvents, "groupEvents")
                 .AddTags(LogTagGroup.D365BCEventConsumer)
                 .Submit();
                continue;
            }

            var importModel = await _convertorService.ConvertStandardModel(scenario, invoices, CancellationToken.None);

            // Documents already stored for this company are taken out of the model, so the charge
            // and the published import cover only new documents.
            importModel = await _jobTaskDetailV2Repository.RemoveExistedDocument(scenario.CompanyCode, importModel);
            // If no documents remain after duplicates are removed, nothing is charged and no event
            // is published for this group.
            if (importModel.DeliveryModels.SelectMany(it => it.Documents).Any())
            {
                //Check payment availability
                var calResult = await _coinService.CalculateAndPay(scenario.CompanyCode, importModel, "ImportD365");
                // A result of -1 from the charge is handled as a payment failure: it is logged at
                // Info level and the group is skipped without publishing.
                if (calResult == -1)
                {
                    ExceptionlessClient.Default
                        .CreateLog(nameof(D365ConsumerEvent), $"Event skipped from payment failure - {scenario.CompanyCode}", Exceptionless.Logging.LogLevel.Info)
                        .AddObject(groupEvents, "groupEvents")
                        .AddTags(LogTagGroup.D365BCEventConsumer)
                        .Submit();
                    continue;
                }

                // The import itself happens in whichever handler consumes this event; here the
                // model is only published, tagged as an automatic action.
                await _eventBus.PublishAsync(new ImportD365Event(new DataImportEventModel
                {
                    Data = importModel,
                    UserType = UserHistoryType.Auto,
                }));
            }
        }

        sw.Stop();
        // The count covers the whole batch, including deleted notifications and groups that were
        // skipped.
        ExceptionlessClient.Default
            .CreateFeatureUsage($"{nameof(D365ConsumerEvent)} - process {request.Value.Count} events, execution time: {sw.Elapsed.TotalSeconds}s")
            .AddObject(request.Value, "events")
            .AddTags(LogTagGroup.D365BCEventConsumer)
            .Submit();
    }

    /// <summary>
    /// Requests each notification's resource one after another with the same client and token. It
    /// returns only invoices whose body parsed with a non-empty Id. Responses with a non-success
    /// status are dropped without a log entry.
    /// </summary>
    private async Task<List<D365SalesInvoices>> QueryD365Invoices(List<D365EventMetadata> request, string accessToken)
    {
        List<D365SalesInvoices> invoices = [];

        var d365Client = _httpClientFactory.CreateClient("D365BusinessCentralClient");
        // The token is set on the client's default headers, so every GET in the loop below sends
        // it.
        d365Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        // OData field list for the invoice header; together with the expand text it asks for the
        // invoice lines with their unit of measure name and the customer details used by the
        // conversion.
        var select = @"
            id, number, invoiceDate, pricesIncludeTax, discountAmount, totalAmountExcludingTax,
            totalTaxAmount, totalAmountIncludingTax, status, currencyCode";
        var expand = @"
            SalesInvoiceLines(
                $expand=
                    unitOfMeasure(
                        $select=displayName
                    )
                ;$select=
                    id, sequence, lineObjectNumber, description, quantity, unitPrice, discountAmount,
                    amountExcludingTax, taxPercent, totalTaxAmount, amountIncludingTax
            ),
            Customer(
                $select=
                    displayName, type, addressLine1, addressLine2, city, postalCode,
                    country, email, phoneNumber, taxRegistrationNumber
            )";
        var filter = "status eq 'Open' or status eq 'Paid'";

        foreach (var notification in request)
        {
            // The notification's resource is used as the request path with the query options
            // appended. Trim removes only whitespace at the ends, so the line breaks inside the
            // select and expand text stay in the URL.
            var response = await d365Client.GetAsync($"{notification.Resource}?Data-Access-Intent=ReadOnly&$select={select}&$expand={expand}&$filter={filter}".Trim());
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var invoice = JObject.Parse(content).ToObject<D365SalesInvoices>();
                // A body that parses but has no Id is logged at Error level together with the raw
                // content, and that notification is skipped.
                if (string.IsNullOrEmpty(invoice.Id))
                {
                    ExceptionlessClient.Default
                        .CreateLog(nameof(QueryD365Invoices), "Parse failed: invalid invoice content", Exceptionless.Logging.LogLevel.Error)
                        .AddObject(notification, "event")
                        .AddObject(content, "content")
                        .AddTags(LogTagGroup.D365BCEventConsumer)
                        .Submit();
                    continue;
                }

                invoices.Add(invoice);
            }
        }

        return invoices;
    }
}
