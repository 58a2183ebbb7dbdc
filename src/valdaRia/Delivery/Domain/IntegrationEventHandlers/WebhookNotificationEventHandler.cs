using EventBus.Abstractions;
using Microsoft.Extensions.Logging;
using valdaRia.Core.Domain.Events;

namespace valdaRia.Delivery.Domain.IntegrationEventHandlers;

/// <summary>
/// Stand-in for the delivery service's webhook sender: it records each notification in the log;
/// posting it to the subscribers' webhook addresses is the delivery service's part.
/// </summary>
public class WebhookNotificationEventHandler : IIntegrationEventHandler<WebhookNotificationEvent>
{
    private readonly ILogger<WebhookNotificationEventHandler> logger;

    public WebhookNotificationEventHandler(ILogger<WebhookNotificationEventHandler> logger)
    {
        this.logger = logger;
    }

    public Task Handle(WebhookNotificationEvent @event)
    {
        logger.LogInformation("Webhook {EventType} for {ETaxNo} ({DocumentNo}) of company {CompanyCode}",
            @event.EventType, @event.ETaxNo, @event.DocumentNo, @event.CompanyCode);
        return Task.CompletedTask;
    }
}
