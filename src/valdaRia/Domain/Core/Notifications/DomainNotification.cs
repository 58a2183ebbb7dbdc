/*
 * MediatR notification carrying one key and one value, both fixed once constructed.
 */
using MediatR;

namespace valdaRia.Domain.Core.Notifications;

public class DomainNotification : INotification
{
    public DomainNotification(string key, string value)
    {
        Key = key;
        Value = value;
    }

    public string Key { get; }
    public string Value { get; }
}
