/*
 * Declares part of the IETaxGoService contract, covering import sending with optional PDF and XML
 * attachments, Excel conversion, validation and templates, PDF retrieval by eTaxNo or document
 * number, file-name registration for XSL transform, pdf2html and pdftotext work, callback results,
 * and CSC signing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.JobTaskDetailHistory;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Domain.Core.Entities;

namespace valdaRia.Core.Generator.Interfaces
{
    public partial interface IETaxGoService
    {
        /// <summary>
        /// Implemented by ValdaRiaService.SendJson; callers may omit userImportModel and
        /// includeSignature, which then default to null.
        /// </summary>
        Task<SendDataResponse> SendJson(DataImportModel data, byte[] pdfFile, byte[] xmlFile, bool isBatch, string module, EventUserImportModel userImportModel = null, bool? includeSignature = null);
        bool EndDownload(string inputFileName);
        MemoryStream ConvertExcelToJson(Stream stream, string extension, string companyCode, string templateToken, string moduleType);
        Task<byte[]> GetVersionPdfByEtaxNo(string etaxNo, int version);
        Task<List<byte[]>> GetPdfByDocumentNo(string documentNo);
        Task<byte[]> GetOriginalPdfByDocumentNo(string documentNo);
        Task<byte[]> GetOriginalPdfByEtaxNo(string documentNo);
        void AddXslTransformFileName(string fileName);
        void DeleteXslTransformFileName(string fileName);
        void AddPdf2HtmlFileName(string fileName);
        void DeletePdf2HtmlFileName(string fileName);
        void AddPdftotextFileName(string fileName);
        void DeletePdftotextFileName(string fileName);
        Task<bool> CallbackResult(string module, string companyCode, List<DeliveryModel> delivery, List<ValdaRiaPdfResultViewModel> results);
        ExcelValidateResult ValidateExcelStructure(Stream stream, string extension, string moduleType, string companyCode);
        Task<bool> UploadExcelTemplateAsync(Stream stream, string extension, string templateType, string fileName);
        Task<byte[]> GetSampleTemplateExcelAsync(string templateType);
        Task<bool> CreateBackupExcelTemplateAsync(string templateType);
        /// <summary>
        /// The result is an unnamed tuple pairing a success flag with the signing result view
        /// model.
        /// </summary>
        Task<(bool , ValdaRiaPdfResultViewModel)> SignCSC(string companyCode, string originalFilePath, string typeText, bool isSignFixed,bool isPromissoryNote);
    }
}
