/*
 * Header, lines and remark of one document; ExcelMetadata starts empty, while Details starts null.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class Document
{
    public Header Header { get; set; }
    public List<Detail> Details { get; set; }
    public string Remark { get; set; }
    public List<ExcelMetadata> ExcelMetadata { get; set; } = new();
}
