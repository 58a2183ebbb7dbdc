/*
 * Sets up the generator module's services and then starts it. AddValdaRiaInfrastructure runs while
 * the container is being built and takes every setting from the given IConfiguration.
 * StartValdaRiaAsync runs later on the built provider and must finish before work begins: it makes
 * sure the database exists and then runs each IRunOnServiceStartup in turn. Most services are
 * scoped, so they share one ValdaRiaDbContext within a scope.
 */
using EventBus;
using EventBus.Abstractions;
using LazyCache;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using StackExchange.Redis;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Generator.AutoMapper;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using valdaRia.Domain.Core.Notifications;
using valdaRia.Infrastructure.Core.Bus;
using valdaRia.Infrastructure.Core.Identity;
using valdaRia.Infrastructure.Core.Services;
using valdaRia.Infrastructure.Core.Repositories;

namespace valdaRia.Infrastructure.Core;

/// <summary>
/// What the generator module's classes are built from: database, event bus, Redis, caches,
/// AutoMapper, MediatR, the named HTTP clients, the signed-in user and the settings.
/// </summary>
public static class InfrastructureBootStrapper
{
    public static IServiceCollection AddValdaRiaInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        // TryAdd keeps any IConfiguration the host already registered and adds this one only if
        // none exists.
        services.TryAddSingleton(configuration);
        // Scoped by default, so there is one context per scope, shared by every repository
        // resolved in it; GetConnectionString reads ConnectionStrings:ValdaRia.
        services.AddDbContext<ValdaRiaDbContext>(options => options.UseNpgsql(configuration.GetConnectionString("ValdaRia")));

        // One bus for the whole app; it is given the scope factory because a singleton cannot hold
        // scoped services directly. The connection and exchange name come from the EventBus
        // settings.
        services.AddSingleton<IEventBus>(sp => new RabbitMqEventBus(sp.GetRequiredService<IServiceScopeFactory>(),
            sp.GetRequiredService<ILogger<RabbitMqEventBus>>(), configuration["EventBus:Connection"], configuration["EventBus:ExchangeName"]));

        // Without a reachable Redis the multiplexer stays disconnected and the running numbers
        // come from the database.
        services.Configure<RedisSettings>(configuration.GetSection("Redis"));
        // Created on first resolve and then shared by everyone.
        services.AddSingleton<IConnectionMultiplexer>(_ =>
        {
            // Falls back to localhost when Redis:ConnectionString is missing.
            var options = ConfigurationOptions.Parse(configuration["Redis:ConnectionString"] ?? "localhost");
            // With false, Connect returns even when the server is unreachable and keeps retrying
            // in the background instead of throwing.
            options.AbortOnConnectFail = false;
            return ConnectionMultiplexer.Connect(options);
        });

        // Registers IMemoryCache; the CachingService built with new() on the next line creates its
        // own cache store rather than using this one.
        services.AddMemoryCache();
        services.AddSingleton<IAppCache>(_ => new CachingService());
        // Registers IMapper with the generator's mapping profiles.
        services.AddAutoMapper(cfg => cfg.AddProfiles(GeneratorAutoMapperConfiguration.RegisterMappings()));

        // Scoped, so each scope's Mediator resolves handlers from that scope and they share its
        // DbContext.
        services.AddScoped<IMediator, Mediator>();
        services.AddScoped<IMediatorHandler, InMemoryBus>();
        // Scoped, so notifications gathered while one scope handles a command stay in that scope
        // and start empty in the next.
        services.AddScoped<IDomainNotificationHandler, DomainNotificationHandler>();
        services.AddScoped<IUnitOfWork, UnitOfWork>();

        // Repositories and services over ValdaRiaDbContext
        services.AddScoped<ID365IntegrationScenarioRepository, D365IntegrationScenarioRepository>();
        services.AddScoped<IJobTaskDetailV2Repository, JobTaskDetailV2Repository>();
        services.AddScoped<ID365IntegrationScenarioService, D365IntegrationScenarioService>();
        services.AddScoped<IFlowAccountIntegrationService, FlowAccountIntegrationService>();
        services.AddScoped<IShopeeService, ShopeeService>();
        services.AddScoped<ILazadaService, LazadaService>();
        services.AddScoped<IFileImportHistoryRepository, FileImportHistoryRepository>();
        // A singleton, unlike the scoped services around it: one instance serves the whole app.
        services.AddSingleton<Solrabex.ThaiNLP.IThaiNlpService, Solrabex.ThaiNLP.Services.ThaiNlpService>();
        services.AddScoped<ICustomerRepository, CustomerRepository>();
        services.AddScoped<IJobTaskRepository, JobTaskRepository>();
        services.AddScoped<IWebHookActivityRepository, WebHookActivityRepository>();
        services.AddScoped<IReportV2Service, ReportV2Service>();
        services.AddScoped<IJobTaskService, JobTaskService>();
        services.AddScoped<IRequestLogService, RequestLogService>();
        services.AddScoped<valdaRia.Delivery.Domain.Interfaces.SolrabexCore.ISolrabexCoreService, SolrabexCoreService>();
        // Registered as its concrete type, so it is resolved by that type and not through an
        // interface.
        services.AddScoped<valdaRia.Delivery.Domain.IntegrationEventHandlers.WebhookNotificationEventHandler>();
        services.AddScoped<IConfigurationRepository, ConfigurationRepository>();
        services.AddScoped<ICloudFlareService, CloudFlareService>();
        services.AddScoped<IJobTaskDetailService, JobTaskDetailService>();
        services.AddScoped<valdaRia.Delivery.Domain.Interfaces.IETaxGoToneService, ETaxGoToneService>();
        services.AddScoped<IRunningNumberSettingRepository, RunningNumberSettingRepository>();
        services.AddScoped<ICoinService, valdaRia.Infrastructure.Core.Services.CoinService>();
        services.AddScoped<IProvinceRepository, ProvinceRepository>();
        services.AddScoped<IDistrictRepository, DistrictRepository>();
        services.AddScoped<ISubDistrictRepository, SubDistrictRepository>();
        services.AddScoped<IPostRepository, PostRepository>();
        services.AddScoped<valdaRia.Core.Domain.Interfaces.V2.IAddressV2Repository, AddressV2Repository>();
        services.AddScoped<IPdfTemplateRepository, PdfTemplateRepository>();
        services.AddScoped<IPdfTemplateSettingRepository, PdfTemplateSettingRepository>();
        services.AddScoped<ITemplateTokenRepository, TemplateTokenRepository>();
        services.AddScoped<IProductRepository, ProductRepository>();
        services.AddScoped<ICompanyRepository, CompanyRepository>();
        services.AddScoped<ICompanyProfileRepository, CompanyProfileRepository>();
        services.AddScoped<ICompanyProfileService, valdaRia.Infrastructure.Core.Services.CompanyProfileService>();
        services.AddScoped<IJobTaskDetailRepository, JobTaskDetailRepository>();
        // Registered by hand as the MediatR handler for ProcessTaskDocOneCommand returning bool,
        // which InMemoryBus.SendCommand reaches through Mediator.Send.
        services.AddScoped<IRequestHandler<valdaRia.Delivery.Domain.Commands.DocOne.ProcessTaskDocOneCommand, bool>, valdaRia.Delivery.Domain.CommandHandlers.ProcessTaskDocOneCommandHandler>();

        // Each child of HttpClients becomes a named client whose key is the name for
        // IHttpClientFactory.CreateClient and whose value is the base address. For example, Docone
        // set to a base URL makes CreateClient("Docone") use that BaseAddress. A value that is not
        // an absolute URI makes new Uri throw when that client is created.
        foreach (var client in configuration.GetSection("HttpClients").GetChildren())
        {
            services.AddHttpClient(client.Key, c => c.BaseAddress = new Uri(client.Value));
        }

        // Bound once at startup; when the SystemUser section is absent, Get returns null and an
        // empty SystemUser with null ids and access level 0 is used.
        services.AddSingleton<ISystemUser>(configuration.GetSection("SystemUser").Get<SystemUser>() ?? new SystemUser());
        // Makes the ExcelMapping section available as IOptions<ExcelMappingModel>.
        services.Configure<ExcelMappingModel>(configuration.GetSection("ExcelMapping"));

        // Returns the same collection so registration calls can be chained.
        return services;
    }

    /// <summary>
    /// Creates the database from the model, then runs every startup task once (phrases, then the
    /// event subscriptions).
    /// </summary>
    public static async Task StartValdaRiaAsync(this IServiceProvider provider)
    {
        // The DbContext is scoped, so it comes from a scope that is disposed when the method ends.
        using var scope = provider.CreateScope();
        // EnsureCreated builds the schema from the model only when the database does not exist; it
        // applies no migrations and leaves an existing database untouched, so later model changes
        // need the database altered separately.
        await scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>().Database.EnsureCreatedAsync();
        // Tasks run one at a time in registration order, and an exception stops the remaining ones
        // and fails startup.
        foreach (var startup in scope.ServiceProvider.GetServices<IRunOnServiceStartup>())
        {
            await startup.RunAsync();
        }

        var logger = scope.ServiceProvider.GetRequiredService<ILogger<IRunOnServiceStartup>>();
        // Logs true when GetLocalization returns a non-null result, meaning the phrases were
        // loaded.
        logger.LogInformation("Phrases loaded: {Loaded}", scope.ServiceProvider.GetRequiredService<ILocalizationService>().GetLocalization() != null);
    }
}
