/*
 * Handles a PerformDataEncryptionEvent by passing its file path to the file service's
 * SimpleEncryptAsync and returning that task, so the event bus awaits the encryption itself.
 */
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Domain.Interfaces;
using EventBus.Abstractions;

namespace valdaRia.Core.Generator.EventHandlers
{

    public class PerformDataEncryptionEventHandler : IIntegrationEventHandler<PerformDataEncryptionEvent>
    {
        private readonly IFileService fileService;

        public PerformDataEncryptionEventHandler(IFileService fileService)
        {
            this.fileService = fileService;
        }

        public Task Handle(PerformDataEncryptionEvent @event)
        {
            return fileService.SimpleEncryptAsync(@event.FilePath);
        }
    }
}
