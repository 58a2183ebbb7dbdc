/*
 * Import shape where each document carries its own delivery settings.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class DataImportModelOneHeader : IDataImportModel
{
    public List<DocumentOneHeader> Documents { get; set; }
}
