namespace valdaRia.Core.Domain.ViewModels;

/// <summary>Import payload: a <see cref="DataImportModel"/> or a <see cref="DataImportModelOneHeader"/>.</summary>
public interface IDataImportModel
{
}
