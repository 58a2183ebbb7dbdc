/*
 * Integration event carrying a DataImportEventModel in Data, the payload type shared with the
 * other import events.
 */
using valdaRia.Core.Domain.ViewModels;
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class ImportExcelEvent : IntegrationEvent
    {
        public ImportExcelEvent(DataImportEventModel data) => Data = data;

        public DataImportEventModel Data { get; set; }
    }
}
