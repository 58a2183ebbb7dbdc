// Stand-in for the EventBus library (not served by any registry): marker of every event handler.
namespace EventBus.Abstractions;

public interface IIntegrationEventHandler
{
}
