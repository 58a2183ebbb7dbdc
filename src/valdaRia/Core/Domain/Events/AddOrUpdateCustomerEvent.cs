/*
 * An integration event whose only payload is one Customer instance.
 */
using EventBus.Events;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Events;

public class AddOrUpdateCustomerEvent : IntegrationEvent
{
    public Customer Customer { get; set; }
}
