using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Domain.Interfaces;

public interface IGeneratorCSVService
{
    Task<byte[]> ConvertCsv(DataImportModel rawData);
}
