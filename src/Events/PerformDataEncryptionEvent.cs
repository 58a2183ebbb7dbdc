/*
 * Integration event naming one file, published by both DocOne copy handlers with the path of the
 * copied file.
 */
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class PerformDataEncryptionEvent : IntegrationEvent
    {
        public PerformDataEncryptionEvent(string filePath)
        {
            FilePath = filePath;
        }
        public string FilePath { get; set; }
    }
}
