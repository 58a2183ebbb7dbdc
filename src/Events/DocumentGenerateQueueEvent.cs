/*
 * Integration event carrying a DataImportModel payload, set by the constructor and exposed as
 * Data.
 */
using valdaRia.Core.Domain.ViewModels;
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class DocumentGenerateQueueEvent : IntegrationEvent
    {
        public DocumentGenerateQueueEvent(DataImportModel data) => Data = data;

        public DataImportModel Data { get; set; }
    }
}
