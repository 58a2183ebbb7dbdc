/*
 * Runs the generator service's startup work: RunAsync first awaits loading of the localization
 * phrases, then registers event handlers on the event bus. ConfigureGeneratorEventBus makes 25
 * subscriptions. Each one pairs an event type with the IIntegrationEventHandler interface for that
 * type, and they are split across four group-name strings. Every call is awaited in turn, so an
 * exception from one subscription ends the method and leaves the later event types unsubscribed.
 * The class keeps no state beyond its three injected services.
 */
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using EventBus.Abstractions;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Services;

public class GeneratorRunOnServiceStartup : IRunOnServiceStartup
{
    private readonly ILocalizationService localizationService;
    private readonly ILogger<GeneratorRunOnServiceStartup> logger;
    private readonly IEventBus eventBus;

    /// <summary>
    /// The logger is created from the factory with this class as its category, while the
    /// localization service and the bus are stored as given.
    /// </summary>
    public GeneratorRunOnServiceStartup(ILoggerFactory loggerFactory, ILocalizationService localizationService, IEventBus eventBus)
    {
        this.localizationService = localizationService;
        logger = loggerFactory.CreateLogger<GeneratorRunOnServiceStartup>();
        this.eventBus = eventBus;
    }

    /// <summary>
    /// Localization is awaited before any subscription is made. LoadLocalization catches its own
    /// exceptions, so a missing or malformed phrase file does not stop the bus from being
    /// configured. The completion message is logged only if every subscription succeeds.
    /// </summary>
    public async Task RunAsync()
    {
        logger.LogInformation("Running startup tasks");

        await this.localizationService.LoadLocalization();

        await this.ConfigureGeneratorEventBus();

        logger.LogInformation("Running startup tasks completed");
    }

    /// <summary>
    /// Group names are plain string literals. Event types meant to share a group must be passed the
    /// identical string, since nothing else here links them.
    /// </summary>
    public async Task ConfigureGeneratorEventBus()
    {
        // File copy, customer, running-number and job-task status events all share this group.
        string groupNameCopyFile = "-Generator";
        // The second type argument is the handler interface rather than a concrete class, so which
        // handler runs for each event is not chosen here.
        await eventBus.SubscribeAsync<CopyXmlToDocOneEvent, IIntegrationEventHandler<CopyXmlToDocOneEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<CopyPdfToDocOneEvent, IIntegrationEventHandler<CopyPdfToDocOneEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<DeleteFileEvent, IIntegrationEventHandler<DeleteFileEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<CopyFileEvent, IIntegrationEventHandler<CopyFileEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<AddOrUpdateCustomerEvent, IIntegrationEventHandler<AddOrUpdateCustomerEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<RunningNumberPersistEvent, IIntegrationEventHandler<RunningNumberPersistEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<RunningNumberSettingsChangedEvent, IIntegrationEventHandler<RunningNumberSettingsChangedEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<UpdateJobTaskStatusEvent, IIntegrationEventHandler<UpdateJobTaskStatusEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<UpdateJobTaskStatEvent, IIntegrationEventHandler<UpdateJobTaskStatEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<UpdateJobTaskDetailStatusEvent, IIntegrationEventHandler<UpdateJobTaskDetailStatusEvent>>(groupNameCopyFile);
        await eventBus.SubscribeAsync<UpdateReportDateDocumentEvent, IIntegrationEventHandler<UpdateReportDateDocumentEvent>>(groupNameCopyFile);

        // re-sign xml from upload side
        string groupNameResign = "-NoWait";
        // The encryption event is registered under the same group string as the re-sign event,
        // even though it is not a re-sign step.
        await eventBus.SubscribeAsync<ResignXmlAndUploadEvent, IIntegrationEventHandler<ResignXmlAndUploadEvent>>(groupNameResign);
        await eventBus.SubscribeAsync<PerformDataEncryptionEvent, IIntegrationEventHandler<PerformDataEncryptionEvent>>(groupNameResign);

        // import data
        string groupNameImportData = "-ImportData";
        // Every import source, whether file, web, spreadsheet or marketplace, shares one group,
        // with the queued generation they lead to.
        await eventBus.SubscribeAsync<ImportDataEvent, IIntegrationEventHandler<ImportDataEvent>>(groupNameImportData);
        // Each import source is subscribed individually, so a new source needs its own
        // SubscribeAsync call here with groupNameImportData.
        await eventBus.SubscribeAsync<ImportWebEvent, IIntegrationEventHandler<ImportWebEvent>>(groupNameImportData);
        await eventBus.SubscribeAsync<ImportExcelEvent, IIntegrationEventHandler<ImportExcelEvent>>(groupNameImportData);
        await eventBus.SubscribeAsync<ImportD365Event, IIntegrationEventHandler<ImportD365Event>>(groupNameImportData);
        await eventBus.SubscribeAsync<ImportFlowAccountEvent, IIntegrationEventHandler<ImportFlowAccountEvent>>(groupNameImportData);
        await eventBus.SubscribeAsync<ImportShopeeEvent, IIntegrationEventHandler<ImportShopeeEvent>>(groupNameImportData);
        await eventBus.SubscribeAsync<ImportLazadaEvent, IIntegrationEventHandler<ImportLazadaEvent>>(groupNameImportData);
        // Queued document generation is placed in the import group, not the file-copy group above.
        await eventBus.SubscribeAsync<DocumentGenerateQueueEvent, IIntegrationEventHandler<DocumentGenerateQueueEvent>>(groupNameImportData);

        // event consumer
        string groupNameEventConsumer = "-EventConsumer";
        // Consumer events for several of the same sources that have import events above are kept
        // under a separate group string from those imports.
        await eventBus.SubscribeAsync<D365ConsumerEvent, IIntegrationEventHandler<D365ConsumerEvent>>(groupNameEventConsumer);
        await eventBus.SubscribeAsync<FlowAccountConsumerEvent, IIntegrationEventHandler<FlowAccountConsumerEvent>>(groupNameEventConsumer);
        await eventBus.SubscribeAsync<ShopeeOrderDocumentProcessEvent, IIntegrationEventHandler<ShopeeOrderDocumentProcessEvent>>(groupNameEventConsumer);
        await eventBus.SubscribeAsync<LazadaOrderDocumentProcessEvent, IIntegrationEventHandler<LazadaOrderDocumentProcessEvent>>(groupNameEventConsumer);
    }
}
