/*
 * Declares preview generation of a document from import data and raw template content.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.ViewModels;

namespace valdaRia.Core.Generator.Interfaces;

public interface IPdfmeService
{
   Task<GenerateResult> GeneratePreview(DataImportModel dataImport, string templateRawContent);
}
