/*
 * Consumes an UpdateJobTaskStatusEvent and sets the status id and error message of the job task
 * identified by ETaxNo, with the repository call wrapped in a Polly wait-and-retry policy.
 * Exceptionless receives an entry on arrival, one per retry, one on completion and the exception
 * if every attempt fails, after which it is rethrown.
 */
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Generator.Events;
using EventBus.Abstractions;
using Exceptionless;
using Polly;

namespace valdaRia.Core.Generator.EventHandlers;
public class UpdateJobTaskStatusEventHandler(IJobTaskRepository jobTaskRepository) : IIntegrationEventHandler<UpdateJobTaskStatusEvent>
{

    public async Task Handle(UpdateJobTaskStatusEvent @event)
    {
        ExceptionlessClient.Default.CreateFeatureUsage("[Consume] UpdateJobTaskStatusEvent")
            .AddObject(@event, "event")
            .Submit();

        // Any exception qualifies for retry because Exception is included. There are at most four
        // attempts, waiting 2, 4 and 8 seconds.
        var policy = Policy.Handle<Microsoft.EntityFrameworkCore.Storage.RetryLimitExceededException>()
            .Or<Microsoft.Data.SqlClient.SqlException>()
            .Or<Exception>()
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
                onRetry: (exception, timespan, retryCount, context) =>
                {
                    ExceptionlessClient.Default.CreateLog($"[Retry {retryCount}/3] Updating JobTaskStatus (ETaxNo: {@event.ETaxNo}) failed, retrying in {timespan.TotalSeconds:n1}s")
                        .AddObject(exception, "exception")
                        .AddObject(@event, "event")
                        .Submit();
                });

        try
        {
            await policy.ExecuteAsync(async () =>
            {
                // The value returned by the repository is awaited but not used; only an exception
                // decides whether the policy retries.
                return await jobTaskRepository.UpdateJobTaskStatusAsync(@event.ETaxNo, @event.StatusId, @event.ErrorMessage);
            });

            ExceptionlessClient.Default.CreateFeatureUsage("UpdateJobTaskStatusEvent - Processing completed")
                .AddObject(@event, "event")
                .Submit();
        }
        catch (Exception ex)
        {
            ex.ToExceptionless()
                .AddObject(@event, "event")
                .Submit();
            // Rethrown so the failure reaches the caller of Handle.
            throw;
        }
    }
}
