/*
 * Declares asynchronous XML generation and regeneration, each returning a GenerateXmlResult.
 */
using System.Threading.Tasks;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.ViewModels;

namespace valdaRia.Core.Generator.Interfaces
{
    public interface IXmlService
    {
        /// <summary>
        /// The xmlFile parameter is optional and defaults to null when the caller supplies no
        /// existing XML bytes.
        /// </summary>
        Task<GenerateXmlResult> GenerateXml(DataImportModel dataImport, byte[] xmlFile = null);
        Task<GenerateXmlResult> ReGenerateXml(DataImportModel dataImport);

        /// <summary>
        /// This overload identifies the document by its e-tax number and document number instead of
        /// a full model.
        /// </summary>
        Task<GenerateXmlResult> ReGenerateXml(string etaxNo, string documentNo);
    }
}
