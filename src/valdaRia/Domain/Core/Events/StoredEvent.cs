/*
 * A stored event: the user, a message type and a details object that holds metadata text.
 */
namespace valdaRia.Domain.Core.Events;

public class StoredEvent
{
    public string User { get; set; }
    public string MessageType { get; set; }
    public StoredEventDetails Details { get; set; }
}
