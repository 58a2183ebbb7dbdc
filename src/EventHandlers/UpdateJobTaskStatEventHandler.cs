/*
 * Consumes an UpdateJobTaskStatEvent and passes its ETaxNo and success flag to the job task
 * repository, under a Polly wait-and-retry policy. Exceptionless records the event on arrival,
 * each retry with its exception, completion on success, and the final exception if all attempts
 * fail; that exception is then rethrown.
 */
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using EventBus.Abstractions;
using Exceptionless;
using Polly;

namespace valdaRia.Core.Generator.EventHandlers;

public class UpdateJobTaskStatEventHandler(IJobTaskRepository jobTaskRepository) : IIntegrationEventHandler<UpdateJobTaskStatEvent>
{
    public async Task Handle(UpdateJobTaskStatEvent @event)
    {
        ExceptionlessClient.Default.CreateFeatureUsage("[Consume] UpdateJobTaskStatEvent")
            .AddObject(@event, "event")
            .Submit();

        // Handling Exception means every failure type is retried. Three retries give at most four
        // calls to UpdateJobTaskStatAsync, with waits of 2, 4 and 8 seconds between them.
        var policy = Policy.Handle<Microsoft.EntityFrameworkCore.Storage.RetryLimitExceededException>()
            .Or<Microsoft.Data.SqlClient.SqlException>()
            .Or<Exception>()
            .WaitAndRetryAsync(
                retryCount: 3,
                sleepDurationProvider: attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)),
                onRetry: (exception, timespan, retryCount, context) =>
                {
                    ExceptionlessClient.Default.CreateLog($"[Retry {retryCount}/3] Updating JobTaskStat (ETaxNo: {@event.ETaxNo}) failed, retrying in {timespan.TotalSeconds:n1}s")
                        .AddObject(exception, "exception")
                        .AddObject(@event, "event")
                        .Submit();
                });

        try
        {
            // The whole repository call is repeated on each attempt, so an update that partly
            // applied before failing is sent again.
            await policy.ExecuteAsync(async () =>
                await jobTaskRepository.UpdateJobTaskStatAsync(@event.ETaxNo, @event.IsSuccess)
            );

            ExceptionlessClient.Default.CreateFeatureUsage("UpdateJobTaskStatEvent - Processing completed")
                .AddObject(@event, "event")
                .Submit();
        }
        catch (Exception ex)
        {
            ex.ToExceptionless()
                .AddObject(@event, "event")
                .Submit();
            // Rethrown after logging so the caller of Handle sees the failure.
            throw;
        }
    }
}
