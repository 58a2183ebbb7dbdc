/*
 * Registers the generator's services, MediatR command handlers and integration event handlers in
 * the DI container; GeneratorSystemBootstrap.ConfigureValdaRiaGeneratorSystem calls it. Most
 * services are scoped, integration event handlers are transient, and the doc-signing and
 * localization services are singletons shared by every scope. One ImportDataCommandHandler class
 * serves seven import command types and one ImportDataEventHandler class serves seven import event
 * types, so each of those classes must implement every matching generic interface. TryAddScoped at
 * the end adds IFileService only if nothing registered it earlier in the collection.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.Services;
using EventBus.Abstractions;
using MediatR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Solrabex.Hsm.Core.Pdf;
using valdaRia.Core.Generator.CommandHandlers;
using valdaRia.Core.Generator.Commands;
using valdaRia.Core.Generator.EventHandlers;
using valdaRia.Core.Domain.Commands;
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Domain.EventHandlers;
using Solrabex.Hsm.Core;
using valdaRia.Core.Storage;
using valdaRia.Core.Application.EventHandlers;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace valdaRia.Core.Generator.Configurations;

public static class GeneratorBootStrapper
{
    /// <summary>
    /// The configuration is read only to pass the HsmSettings section to AddHsmCore; no other
    /// registration here uses it.
    /// </summary>
    public static IServiceCollection AddGeneratorServices(this IServiceCollection services, IConfiguration configuration)
    {
        // Scoped lifetime gives one StorageProviderFactory per DI scope, shared by every service
        // resolved in that scope.
        services.AddScoped<IStorageProviderFactory, StorageProviderFactory>();

        services.AddScoped<IReportPdfService, ReportPdfService>();
        services.AddScoped<IConvertorService, ConvertorService>();
        services.AddScoped<IValidationService, ValidationService>();

        /// Add Generator Services
        services.AddScoped<IGeneratorContext, GeneratorContext>();
        services.AddScoped<IRunningNumberGenerationService, RunningNumberGenerationService>();
        services.AddScoped<IETaxGoService, ValdaRiaService>();
        services.AddScoped<IGeneratorService, GeneratorService>();
        services.AddScoped<IPdfService, PdfService>();
        services.AddScoped<IPdfmeService, PdfmeService>();
        services.AddScoped<IPrintnetService, PrintnetService>();
        services.AddScoped<IExcelService, ExcelService>();

        services.AddScoped<IAddressGeneratorService, AddressGeneratorService>();
        services.AddScoped<ILogoService, LogoService>();

        services.AddScoped<IXmlService, XmlService>();
        // Anything asking for IXmlGenerator receives XmlGeneratorWrapper.
        services.AddScoped<IXmlGenerator, XmlGeneratorWrapper>();
        services.AddScoped<IXmlSchemaValidationService, XmlSchemaValidationService>();
        services.AddScoped<IWebhookActivityInitializationService, WebhookActivityInitializationService>();

        // HSM Services
        services.AddHsmCore(configuration.GetSection("HsmSettings"));
        // The secure and the plain PDF encrypter are both configured with AesRc4_128 and the
        // Printing permission.
        services.AddSecurePdfEncrypter(EncryptAlgorithm.AesRc4_128, PdfPermission.Printing);
        services.AddPdfEncrypter(EncryptAlgorithm.AesRc4_128, PdfPermission.Printing);

        // Fix Missing Doc in DocOne
        services.AddScoped<IRequestHandler<FixMissingDocOneFileCommand, bool>, FixMissingDocOneFileCommandHandler>();

        // Import commands sent by ImportDataEventHandler
        services.AddScoped<IRequestHandler<ProcessTaskImportDataCommand, bool>, ImportDataCommandHandler>();
        // The remaining import command types resolve to the same class as
        // ProcessTaskImportDataCommand. Scoped registrations are per service type, so within one
        // scope each interface gets its own ImportDataCommandHandler instance.
        services.AddScoped<IRequestHandler<ProcessTaskImportWebCommand, bool>, ImportDataCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskImportExcelCommand, bool>, ImportDataCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskImportD365Command, bool>, ImportDataCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskImportFlowAccountCommand, bool>, ImportDataCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskImportShopeeCommand, bool>, ImportDataCommandHandler>();
        services.AddScoped<IRequestHandler<ProcessTaskImportLazadaCommand, bool>, ImportDataCommandHandler>();

        // Register EventHandler
        services.AddTransient<IIntegrationEventHandler<ImportDataEvent>, ImportDataEventHandler>();
        // ImportDataEventHandler is mapped to all seven import event types; as a transient, a new
        // instance is built on every resolution.
        services.AddTransient<IIntegrationEventHandler<ImportWebEvent>, ImportDataEventHandler>();
        services.AddTransient<IIntegrationEventHandler<ImportExcelEvent>, ImportDataEventHandler>();
        services.AddTransient<IIntegrationEventHandler<ImportD365Event>, ImportDataEventHandler>();
        services.AddTransient<IIntegrationEventHandler<ImportFlowAccountEvent>, ImportDataEventHandler>();
        services.AddTransient<IIntegrationEventHandler<ImportShopeeEvent>, ImportDataEventHandler>();
        services.AddTransient<IIntegrationEventHandler<ImportLazadaEvent>, ImportDataEventHandler>();

        // These two handlers consume the CopyXmlToDocOneEvent and CopyPdfToDocOneEvent published
        // by FixMissingDocOneFileCommandHandler.
        services.AddTransient<IIntegrationEventHandler<CopyXmlToDocOneEvent>, CopyXmlToDocOneEventHandler>();
        services.AddTransient<IIntegrationEventHandler<CopyPdfToDocOneEvent>, CopyPdfToDocOneEventHandler>();
        services.AddTransient<IIntegrationEventHandler<DeleteFileEvent>, DeleteFileEventHandler>();
        services.AddTransient<IIntegrationEventHandler<ResignXmlAndUploadEvent>, ResignXmlAndUploadEventHandler>();
        services.AddTransient<IIntegrationEventHandler<PerformDataEncryptionEvent>, PerformDataEncryptionEventHandler>();
        services.AddTransient<IIntegrationEventHandler<CopyFileEvent>, CopyFileEventHandler>();
        services.AddTransient<IIntegrationEventHandler<AddOrUpdateCustomerEvent>, AddOrUpdateCustomerEventHandler>();
        services.AddTransient<IIntegrationEventHandler<D365ConsumerEvent>, D365ConsumerEventHandler>();
        services.AddTransient<IIntegrationEventHandler<FlowAccountConsumerEvent>, FlowAccountConsumerEventHandler>();
        services.AddTransient<IIntegrationEventHandler<UpdateJobTaskStatusEvent>, UpdateJobTaskStatusEventHandler>();
        services.AddTransient<IIntegrationEventHandler<UpdateJobTaskStatEvent>, UpdateJobTaskStatEventHandler>();
        services.AddTransient<IIntegrationEventHandler<UpdateJobTaskDetailStatusEvent>, UpdateJobTaskDetailStatusEventHandler>();
        services.AddTransient<IIntegrationEventHandler<UpdateReportDateDocumentEvent>, UpdateReportDateDocumentEventHandler>();

        // Running Number Redis
        services.AddTransient<IIntegrationEventHandler<RunningNumberPersistEvent>, RunningNumberPersistEventHandler>();
        // Running-number persistence and settings-change events each have their own handler.
        services.AddTransient<IIntegrationEventHandler<RunningNumberSettingsChangedEvent>, RunningNumberSettingsChangedEventHandler>();

        // Shopee and Lazada order-document events have dedicated handlers, separate from the
        // ImportShopeeEvent and ImportLazadaEvent handled by ImportDataEventHandler.
        services.AddTransient<IIntegrationEventHandler<ShopeeOrderDocumentProcessEvent>, ShopeeOrderDocumentProcessEventHandler>();
        services.AddTransient<IIntegrationEventHandler<LazadaOrderDocumentProcessEvent>, LazadaOrderDocumentProcessEventHandler>();

        // AddTransient adds this implementation alongside any other IRunOnServiceStartup
        // registrations, so resolving the enumerable returns all of them.
        services.AddTransient<IRunOnServiceStartup, GeneratorRunOnServiceStartup>();

        // As a singleton, one DocSignService is shared across all scopes, so it should not depend
        // on the scoped services registered above.
        services.AddSingleton<IDocSignService, DocSignService>();

        // Localization service
        services.AddSingleton<ILocalizationService, LocalizationService>();

        // TryAddScoped keeps an IFileService registered earlier in the collection, so a host can
        // supply its own implementation before this method runs.
        services.TryAddScoped<IFileService, FileService>();

        // Register EventHandler
        services.AddTransient<IIntegrationEventHandler<DocumentGenerateQueueEvent>, DocumentGenerateQueueEventHandler>();

        // The collection is returned for chaining, though GeneratorSystemBootstrap ignores the
        // result and returns its own reference.
        return services;
    }
}
