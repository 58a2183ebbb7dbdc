namespace valdaRia.Domain.Core.Notifications;

/// <summary>
/// Collects the domain notifications (validation errors) raised while one scope handles a command.
/// </summary>
public class DomainNotificationHandler : IDomainNotificationHandler
{
    private readonly List<DomainNotification> notifications = new();

    public Task Handle(DomainNotification notification, CancellationToken cancellationToken)
    {
        notifications.Add(notification);
        return Task.CompletedTask;
    }
}
