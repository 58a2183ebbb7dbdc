using valdaRia.Domain.Core.Enums;

namespace valdaRia.Domain.Core.Dtos;

/// <summary>
/// A document of a manual job task found to exist already.
/// </summary>
public class JobTaskManualDuplicate
{
    public JobTaskManualDuplicateType DuplicateType { get; set; }
    public string ErrorMessage { get; set; }
    public string DocumentNo { get; set; }
    public string DocumentType { get; set; }
}
