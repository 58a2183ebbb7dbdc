/*
 * Integration event wrapping a D365EventConsumeModel payload, exposed through the lower-case data
 * property.
 */
using valdaRia.Core.Domain.Models;
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class D365ConsumerEvent : IntegrationEvent
    {
        public D365EventConsumeModel data { get; set; }
        public D365ConsumerEvent(D365EventConsumeModel data)
        {
            this.data = data;
        }
    }
}
