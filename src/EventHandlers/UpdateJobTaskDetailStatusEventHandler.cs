/*
 * Consumes an UpdateJobTaskDetailStatusEvent and writes its status id, status date and message to
 * the job task detail identified by ETaxNo and DocumentNo, running the repository call under a
 * Polly wait-and-retry policy. Exceptionless gets a feature-usage entry when the event arrives, a
 * log entry on each retry, a completion entry on success and, if every attempt fails, the final
 * exception with the event attached.
 */
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using EventBus.Abstractions;
using Exceptionless;
using Polly;

namespace valdaRia.Core.Generator.EventHandlers;
internal class UpdateJobTaskDetailStatusEventHandler(IJobTaskDetailRepository jobTaskDetailRepository) : IIntegrationEventHandler<UpdateJobTaskDetailStatusEvent>
{
    public async Task Handle(UpdateJobTaskDetailStatusEvent @event)
    {
        ExceptionlessClient.Default.CreateFeatureUsage("[Consume] UpdateJobTaskDetailStatusEvent")
            .AddObject(@event, "event")
            .Submit();

        // Because the policy also handles Exception, any failure is retried, not only the SQL and
        // EF errors named first. Three retries allow at most four attempts, with waits of 2, 4 and
        // 8 seconds (2^retry attempt).
        var policy = Policy.Handle<Microsoft.EntityFrameworkCore.Storage.RetryLimitExceededException>()
            .Or<Microsoft.Data.SqlClient.SqlException>()
            .Or<Exception>()
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
                onRetry: (exception, timespan, retryCount, context) =>
                {
                    // Runs before each wait, so the retry count reads 1/3, 2/3 and 3/3, and each
                    // entry carries both the exception and the event.
                    ExceptionlessClient.Default.CreateLog($"[Retry {retryCount}/3] Updating JobTaskDetailStatus (ETaxNo: {@event.ETaxNo}, DocumentNo: {@event.DocumentNo}) failed, retrying in {timespan.TotalSeconds:n1}s")
                        .AddObject(exception, "exception")
                        .AddObject(@event, "event")
                        .Submit();
                });

        try
        {
            await policy.ExecuteAsync(async () => await jobTaskDetailRepository.UpdateStatusAsync(@event.ETaxNo, @event.DocumentNo, @event.DateStatus, @event.StatusId, @event.Message));

            ExceptionlessClient.Default.CreateFeatureUsage("[UpdateJobTaskDetailStatusEvent] - Processing completed")
                .AddObject(@event, "event")
                .Submit();
        }
        catch (Exception e)
        {
            e.ToExceptionless()
                .AddObject(@event, "event")
                .Submit();
            // Rethrowing after the report lets the caller of Handle see that the update failed,
            // instead of treating the event as processed.
            throw;
        }        
    }
}
