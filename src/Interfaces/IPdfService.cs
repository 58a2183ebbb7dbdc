/*
 * Declares PDF generation for import data, with a preview variant, a regenerate, and a PDF/A-3
 * step.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.ViewModels;

namespace valdaRia.Core.Generator.Interfaces;

public interface IPdfService
{
   Task<GeneratePdfResult> GeneratePdf(DataImportModel dataImport, byte[] pdfFile = null);
   Task<GeneratePdfResult> GeneratePdfPreview(DataImportModel dataImport, byte[] pdfFile = null);

   /// <summary>
   /// Takes an existing PDF's bytes plus a base path, date folder, template number, document code
   /// and the PDF and XML file names, and returns new bytes.
   /// </summary>
   Task<byte[]> GeneratePdfA3(string basePath, string dateFolder,
       string templateNo, string documentCode, string pdfFilename, string xmlFilename, byte[] filePdf);
   Task<GeneratePdfResult> ReGeneratePdf(DataImportModel dataImport);

}
