/*
 * Handles a queued document-generation event by passing its Data to the generator service and
 * logging the start, success or failure in Exceptionless. Each Handle call makes a fresh GUID so
 * the entries for one run can be matched up. Data may be null: the logged summaries use
 * null-conditional access so they cannot throw, but Generate receives the value unchanged.
 * Exceptions are recorded as critical and not rethrown, so Handle finishes normally either way.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using EventBus.Abstractions;
using Exceptionless;
using Microsoft.Extensions.Options;

namespace valdaRia.Core.Generator.EventHandlers
{
    internal class DocumentGenerateQueueEventHandler : IIntegrationEventHandler<DocumentGenerateQueueEvent>
    {
        /// <summary>
        /// Injected once through the constructor and reused for every event this instance handles.
        /// </summary>
        private readonly IGeneratorService generatorService;

        public DocumentGenerateQueueEventHandler(IGeneratorService generatorService)
        {
            this.generatorService = generatorService;
        }

        public async Task Handle(DocumentGenerateQueueEvent @event)
        {
            // Generated per call rather than taken from the event, so two handlings of the same
            // event log under different ids.
            var eventId = Guid.NewGuid().ToString();

            try
            {
                // Logged before Generate, so a start entry exists even if generation fails;
                // HasWriter only reports whether Data is non-null.
                ExceptionlessClient.Default.CreateLog("DocumentGenerateQueueEventHandler.Handle",
                    "Starting document generation from queue")
                    .SetProperty("EventId", eventId)
                    .SetProperty("FromQueue", true)
                    .SetProperty("DocumentData", new
                    {
                        @event.Data?.InputFileName,
                        @event.Data?.DateCycle,
                        DeliveryModelsCount = @event.Data?.DeliveryModels?.Count,
                        HasWriter = @event.Data != null
                    })
                    .Submit();

                // Call without WebsocketId when from queue
                await this.generatorService.Generate(@event.Data, null, null, false, true, null, true, true);

                // Reached only when Generate completes without throwing; this summary leaves out
                // HasWriter.
                ExceptionlessClient.Default.CreateLog("DocumentGenerateQueueEventHandler.Handle",
                    "Document generation completed successfully")
                    .SetProperty("EventId", eventId)
                    .SetProperty("FromQueue", true)
                    .SetProperty("DocumentData", new
                    {
                        @event.Data?.InputFileName,
                        @event.Data?.DateCycle,
                        DeliveryModelsCount = @event.Data?.DeliveryModels?.Count
                    })
                    .Submit();
            }
            catch (System.Exception ex)
            {
                // Attaches the whole Data object as EventData alongside the summary, then swallows
                // the exception.
                ex.ToExceptionless()
                    .SetProperty("EventId", eventId)
                    .SetProperty("FromQueue", true)
                    .SetProperty("Handler", nameof(DocumentGenerateQueueEventHandler))
                    .SetProperty("Method", nameof(Handle))
                    .SetProperty("DocumentData", new
                    {
                        @event.Data?.InputFileName,
                        @event.Data?.DateCycle,
                        DeliveryModelsCount = @event.Data?.DeliveryModels?.Count,
                        HasWriter = @event.Data != null
                    })
                    .SetProperty("EventData", @event.Data)
                    .AddTags("DocumentGeneration", "QueueHandler", "GeneratorError")
                    .MarkAsCritical()
                    .Submit();
            }
        }
    }
}
