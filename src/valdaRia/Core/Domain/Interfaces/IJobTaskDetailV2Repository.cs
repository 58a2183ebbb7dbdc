using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Domain.Interfaces;

public interface IJobTaskDetailV2Repository
{
    /// <summary>
    /// Returns the model without the documents the company already has.
    /// </summary>
    Task<DataImportModel> RemoveExistedDocument(string companyCode, DataImportModel model);
}
