/*
 * Integration event carrying an hour as a plain int, with no range check.
 */
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class FlowAccountConsumerEvent : IntegrationEvent
    {
        public int Hour { get; set; }
        public FlowAccountConsumerEvent(int hour) => Hour = hour;
    }
}
