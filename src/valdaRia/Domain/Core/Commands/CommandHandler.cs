/*
 * Base for command handlers, giving them a shared unit of work, a bus and a notification handler.
 */
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Notifications;

namespace valdaRia.Domain.Core.Commands;

public abstract class CommandHandler
{
    protected readonly IUnitOfWork uow;
    protected readonly IMediatorHandler bus;
    protected readonly IDomainNotificationHandler notifications;

    protected CommandHandler(IUnitOfWork uow, IMediatorHandler bus, IDomainNotificationHandler notifications)
    {
        this.uow = uow;
        this.bus = bus;
        this.notifications = notifications;
    }

    /// <summary>
    /// Hands each error of the command's last validation to the notification handler.
    /// </summary>
    protected void NotifyValidationErrors(Command message)
    {
        // A command that was never validated has no result, so there is nothing to report.
        if (message.ValidationResult == null)
        {
            return;
        }

        foreach (var error in message.ValidationResult.Errors)
        {
            // Each error becomes a notification keyed by its property name; because this method is
            // synchronous, it blocks on the async handler.
            notifications.Handle(new DomainNotification(error.PropertyName, error.ErrorMessage), CancellationToken.None)
                .GetAwaiter().GetResult();
        }
    }
}
