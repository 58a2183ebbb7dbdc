/*
 * Pairs a long id with a user id, an action and extra data text.
 */
namespace valdaRia.Core.Application.ViewModels;

public class EventLog
{
    public long Id { get; set; }
    public string UserId { get; set; }
    public string Action { get; set; }
    public string ExtendedData { get; set; }
}
