/*
 * Integration event carrying a SendDataRequestModel in the lower-case data property.
 */
using valdaRia.Core.Domain.ViewModels;
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class ImportDataEvent : IntegrationEvent
    {
        public ImportDataEvent(SendDataRequestModel data) => this.data = data;

        public SendDataRequestModel data { get; set; }
    }
}
