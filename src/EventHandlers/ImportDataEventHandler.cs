/*
 * Turns seven kinds of import events into matching mediator commands. ImportDataEvent is sent
 * straight through, while the other six go through ExecuteWithRetryAsync, which retries a failing
 * command with growing delays, logs each retry and the outcome, and rethrows the last exception so
 * the caller sees the failure.
 */
using EventBus.Abstractions;
using EventBus.Events;
using valdaRia.Core.Domain.EventHandlers;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Commands;
using valdaRia.Core.Generator.Events;
using Exceptionless;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using System;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.EventHandlers
{
    public class ImportDataEventHandler : IntegrationEventHandler,
        IIntegrationEventHandler<ImportDataEvent>,
        IIntegrationEventHandler<ImportWebEvent>,
        IIntegrationEventHandler<ImportExcelEvent>,
        IIntegrationEventHandler<ImportD365Event>,
        IIntegrationEventHandler<ImportFlowAccountEvent>,
        IIntegrationEventHandler<ImportShopeeEvent>,
        IIntegrationEventHandler<ImportLazadaEvent>
    {
        public ImportDataEventHandler(
              IEventBus bus
            , IServiceScopeFactory serviceScopeFactory
            ) : base(bus, serviceScopeFactory)
        {
            // The mediator is resolved once from the base class's ServiceScope when the handler is
            // built and is reused for every event this instance handles.
            mediator = ServiceScope.ServiceProvider.GetRequiredService<valdaRia.Domain.Core.Bus.IMediatorHandler>();
        }

        private readonly valdaRia.Domain.Core.Bus.IMediatorHandler mediator;

        /// <summary>
        /// Handle Import-Data-event
        /// </summary>
        public Task Handle(ImportDataEvent @event)
        {
            // This path has no retry and no completion or failure log; any exception from the
            // command reaches the caller directly.
            return mediator.SendCommand(new ProcessTaskImportDataCommand(@event.data));
        }

        /// <summary>
        /// Handle Import-valdaRiaWeb-event
        /// </summary>
        public Task Handle(ImportWebEvent @event)
        {
            // Execute with retry
            return ExecuteWithRetryAsync(@event, async () =>
            {
                // The command is built inside the lambda, so each attempt sends a fresh command
                // made from the same event data.
                await mediator.SendCommand(new ProcessTaskImportWebCommand(@event.Data));
            }, "[ImportWebEvent] - valdaRia Web");
        }

        /// <summary>
        /// Handle Import-Excel-event
        /// </summary>
        public Task Handle(ImportExcelEvent @event)
        {
            // Execute with retry
            return ExecuteWithRetryAsync(@event, async () =>
            {
                await mediator.SendCommand(new ProcessTaskImportExcelCommand(@event.Data));
            }, "[ImportExcelEvent] - valdaRia Excel");
        }

        /// <summary>
        /// Handle Import-D365-event
        /// </summary>
        public Task Handle(ImportD365Event @event)
        {
            return ExecuteWithRetryAsync(@event, async () =>
            {
                await mediator.SendCommand(new ProcessTaskImportD365Command(@event.Data));
            }, "[ImportD365Event] - Dynamics 365");
        }

        /// <summary>
        /// Handle Import-FlowAccount-event
        /// </summary>
        public Task Handle(ImportFlowAccountEvent @event)
        {
            return ExecuteWithRetryAsync(@event, async () =>
            {
                await mediator.SendCommand(new ProcessTaskImportFlowAccountCommand(@event.Data));
            }, "[ImportFlowAccountEvent] - FlowAccount");
        }

        /// <summary>
        /// Handle Import-Shopee-event
        /// </summary>
        public Task Handle(ImportShopeeEvent @event)
        {
            return ExecuteWithRetryAsync(@event, async () =>
            {
                await mediator.SendCommand(new ProcessTaskImportShopeeCommand(@event.Data));
            }, "[ImportShopeeEvent] - Shopee");
        }

        /// <summary>
        /// Handle Import-Lazada-event
        /// </summary>
        public Task Handle(ImportLazadaEvent @event)
        {
            return ExecuteWithRetryAsync(@event, async () =>
            {
                await mediator.SendCommand(new ProcessTaskImportLazadaCommand(@event.Data));
            }, "[ImportLazadaEvent] - Lazada");
        }

        /// <summary>
        /// A new policy is built per call and handles every exception type. The delay is 2 raised
        /// to the retry number in seconds, so retries wait 2, 4 and 8 seconds, giving four attempts
        /// and about 14 seconds of waiting before giving up. Each retry is logged with its number,
        /// delay, exception and the event.
        /// </summary>
        private async Task ExecuteWithRetryAsync<TEvent>(TEvent @event, Func<Task> commandAction, string eventName)
        {
            var retryPolicy = Policy.Handle<Exception>().WaitAndRetryAsync(3,
                exponent => TimeSpan.FromSeconds(Math.Pow(2, exponent)),
                (exception, timespan, retryCount, context) =>
                {
                    ExceptionlessClient.Default
                        .CreateLog($"[Retry {retryCount}/3] Processing {eventName} failed, retrying in {timespan.TotalSeconds:n1}s")
                        .AddObject(exception, "exception")
                        .AddObject(@event, "event")
                        .Submit();
                });

            try
            {
                await retryPolicy.ExecuteAsync(commandAction);
                // The completion entry is written only after an attempt succeeds.
                ExceptionlessClient.Default.CreateFeatureUsage(eventName + " - Processing queue completed")
                    .AddObject(@event, "event")
                    .Submit();
            }
            catch (Exception ex)
            {
                ex.ToExceptionless()
                    .AddObject(@event, "event")
                    .Submit();
                // Rethrowing after logging faults the returned task, so the event bus sees the
                // failure once the last attempt has failed.
                throw;
            }
        }
    }
}
