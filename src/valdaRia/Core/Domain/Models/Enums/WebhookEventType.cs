/*
 * An enum with one member, StatusCompleted, implicitly valued 0.
 */
namespace valdaRia.Core.Domain.Models.Enums;

public enum WebhookEventType
{
    StatusCompleted
}
