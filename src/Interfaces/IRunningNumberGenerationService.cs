/*
 * Declares an asynchronous step that ensures document numbers on an import model for a given
 * company code.
 */
using valdaRia.Core.Domain.ViewModels;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Interfaces
{
    public interface IRunningNumberGenerationService
    {
        Task EnsureDocumentNumbersAsync(DataImportModel dataImport, string companyCode);
    }
}
