/*
 * Source Excel row index plus a flag to skip its document.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class ExcelMetadata
{
    public int ExcelRowIndex { get; set; }
    public bool SkipDocument { get; set; }
}
