/*
 * Deletes the file at the event's path if it exists, retrying on IOException and logging each
 * retry.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Generator.Events;
using EventBus.Abstractions;
using Exceptionless;
using Polly;

namespace valdaRia.Core.Generator.EventHandlers;

public class DeleteFileEventHandler : IIntegrationEventHandler<DeleteFileEvent>
{
    private readonly IFileService fileService;

    public DeleteFileEventHandler(IFileService fileService)
    {
        this.fileService = fileService;
    }

    public async Task Handle(DeleteFileEvent @event)
    {
        var fileExist = await fileService.ExistsAsync(@event.Path);
        if (fileExist)
        {
            // Attempts 1 to 3 wait 2, 4 and 8 seconds. After the third retry the IOException
            // propagates, and other exception types are not retried.
            await Policy.Handle<IOException>()
                    .WaitAndRetryAsync(3, attempt => TimeSpan.FromSeconds(Math.Pow(2, attempt)), (ex, time) =>
                    {
                        ExceptionlessClient.Default.CreateLog($"Fail to delete file due to '{ex.Message}' retry in {time.TotalSeconds:n1}s").Submit();
                    }).ExecuteAsync(async () => await fileService.DeleteAsync(@event.Path));
        }
    }
}
