using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Core.Domain.ViewModels.JobTaskDetailHistory;

/// <summary>
/// Who imported: the user type and, for web users, the user id.
/// </summary>
public class EventUserImportModel
{
    public UserHistoryType UserType { get; set; }
    public string UserId { get; set; }
}
