// Stand-in for the EventBus library (not served by any registry): publishes and subscribes integration events.
using EventBus.Events;

namespace EventBus.Abstractions;

public interface IEventBus
{
    /// <summary>
    /// Publishes the event under its class name. With <paramref name="waitForConfirm"/> the call
    /// returns only once the broker has confirmed the message, and throws if it refused it.
    /// </summary>
    Task PublishAsync(IntegrationEvent @event, bool waitForConfirm = false, CancellationToken cancellationToken = default);

    /// <summary>
    /// Consumes <typeparamref name="TEvent"/> from the durable queue named after the event class
    /// plus <paramref name="suffix"/>; each message is handled in a fresh DI scope.
    /// </summary>
    Task SubscribeAsync<TEvent, THandler>(string suffix)
        where TEvent : IntegrationEvent
        where THandler : IIntegrationEventHandler<TEvent>;
}
