/*
 * Declares document generation from a DataImportModel: a full generate, a regenerate, a preview,
 * and a preview rendered from raw template content.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.JobTaskDetailHistory;
using valdaRia.Core.Generator.ViewModels;

namespace valdaRia.Core.Generator.Interfaces;

public interface IGeneratorService
{
   /// <summary>
   /// Unless the caller says otherwise, generation validates both email and SMS, is not a batch,
   /// and is not marked as coming from a queue.
   /// </summary>
   Task<GenerateResult> Generate(DataImportModel dataImport, byte[] pdfFile = null, byte[] xmlFile = null, bool isBatch = false, bool fromQueue = false, EventUserImportModel userImportModel = null, bool validateEmail = true, bool validateSms = true);
   Task<GenerateResult> ReGenerate(DataImportModel dataImport, bool isBatch = false);
   Task<GenerateResult> GeneratePreview(DataImportModel dataImport, byte[] pdfFile = null);
   Task<GenerateResult> GeneratePdfmePreview(DataImportModel dataImport, string templateRawContent);
}
