using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Import payload published with the importing user's type and id.
/// </summary>
public class DataImportEventModel
{
    public UserHistoryType UserType { get; set; }
    public string UserId { get; set; }
    public DataImportModel Data { get; set; }
}
