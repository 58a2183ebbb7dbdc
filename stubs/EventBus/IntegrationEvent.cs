// Stand-in for the EventBus library (not served by any registry): base class of every integration event.
namespace EventBus.Events;

public class IntegrationEvent
{
    public Guid Id { get; set; } = Guid.NewGuid();
}
