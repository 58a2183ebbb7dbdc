/*
 * Integration event carrying one file path, assigned by the constructor.
 */
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class DeleteFileEvent : IntegrationEvent
    {
        public DeleteFileEvent(string path) => Path = path;
        public string Path { get; set; }
    }
}
