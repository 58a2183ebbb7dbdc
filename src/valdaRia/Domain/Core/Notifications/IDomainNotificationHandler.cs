/*
 * Lets DomainNotification handlers be registered and resolved through one interface.
 */
using MediatR;

namespace valdaRia.Domain.Core.Notifications;

public interface IDomainNotificationHandler : INotificationHandler<DomainNotification>
{
}
