// Stand-in for the EventBus library (not served by any registry): handler of one event type.
namespace EventBus.Abstractions;

public interface IIntegrationEventHandler<in TEvent> : IIntegrationEventHandler
{
    Task Handle(TEvent @event);
}
