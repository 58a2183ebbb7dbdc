namespace valdaRia.Domain.Core.Events;

/// <summary>
/// Details of a <see cref="StoredEvent"/>.
/// </summary>
public class StoredEventDetails
{
    public string Metadata { get; set; }
}
