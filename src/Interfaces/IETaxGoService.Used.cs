/*
 * Declares the e-tax service operations used in this program. These cover validating and sending
 * CSV or JSON document data, building one-header import models from each document view model type,
 * previews, batch and status checks, and address lookups. They also cover rerunning, downloading
 * or regenerating stored requests. The interface is partial, so its members may be split across
 * several declarations.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.Addresses;
using valdaRia.Core.Domain.ViewModels.JobTaskDetailHistory;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Domain.Core.Dtos;
using Newtonsoft.Json.Linq;

namespace valdaRia.Core.Generator.Interfaces;

public partial interface IETaxGoService
{
   Task<ValidationResult> ValidateCsv(string data);
   Task<ValidationResult> ValidateJson(JObject data);
   Task<ValidationResult> ValidateJson(DataImportModel data);
   Task<ValidationResult> ValidateJson(DataImportModelOneHeader data);
   Task<SendDataResponse> SendCsv(string data);
   /// <summary>
   /// This three-argument form takes a raw JObject. The typed overloads below instead take optional
   /// module name, batch flag, PDF and XML bytes, and importing-user model.
   /// </summary>
   Task<SendDataResponse> SendJson(JObject data, string method, bool isBatch);
   /// <summary>
   /// Each Generate...Async method maps one document view model type to a DataImportModelOneHeader,
   /// the same type the SendJson and SendJsonPreview overloads accept.
   /// </summary>
   Task<DataImportModelOneHeader> GenerateTaxInvoiceAsync(TaxInvoiceViewModel data);
   Task<DataImportModelOneHeader> GenerateDebitNoteAsync(DebitNoteViewModel data);
   Task<DataImportModelOneHeader> GenerateCreditNoteAsync(CreditNoteViewModel data);
   Task<DataImportModelOneHeader> GenerateReplacedTaxInvoiceAsync(ReplacedTaxInvoiceViewModel data);
   Task<DataImportModelOneHeader> GenerateInvoiceAsync(InvoiceViewModel data);
   Task<DataImportModelOneHeader> GenerateReceiptAsync(ReceiptViewModel data);
   Task<DataImportModelOneHeader> GenerateInvoiceAndTaxInvoiceAsync(InvoiceAndTaxInvoiceViewModel data);
   Task<DataImportModelOneHeader> GenerateReceiptAndTaxInvoiceAsync(ReceiptAndTaxInvoiceViewModel data);
   Task<DataImportModelOneHeader> GenerateDeliveryOrderAndTaxInvoiceAsync(DeliveryOrderAndTaxInvoiceViewModel data);
   Task<DataImportModelOneHeader> GenerateAbbreviatedTaxInvoiceAsync(AbbreviatedTaxInvoiceViewModel data);
   Task<DataImportModelOneHeader> GenerateReceiptAbbreviatedTaxInvoiceAsync(ReceiptAbbreviatedTaxInvoiceViewModel data);
   Task<SendDataSellerResponse> GetSellerInfoAsync();
   Task<object> MapCalculateTaxInvoiceAsync(TaxInvoiceViewModel data);
   Task<ValidationPaidResult> SendJsonFromModal(JObject data, CancellationToken cancellationToken);
   Task<SendDataResponse> SendJsonPreview(JObject data);
   /// <summary>
   /// With every optional argument left out, module is "SendJson", isBatch is false, and the file
   /// and user arguments are null. ImportDataCommandHandler passes its own module names, such as
   /// "ImportExcel".
   /// </summary>
   Task<SendDataResponse> SendJson(DataImportModel data, string module = "SendJson", bool isBatch = false, byte[] pdfFile = null, byte[] xmlFile = null, EventUserImportModel userImportModel = null);
   Task<SendDataResponse> SendJson(DataImportModelOneHeader data, string module = "SendJson", bool isBatch = false, byte[] pdfFile = null, byte[] xmlFile = null, EventUserImportModel userImportModel = null);
   Task<SendDataResponse> SendJsonPreview(DataImportModelOneHeader data);
   Task<SendDataResponse> SendJsonPreview(DataImportModel data);

   Task<ImportDataResponse> ImportData(List<SendDataRequestModel> datas);
   Task<CheckBatchResponse> Batch(string batchId);

   Task<CheckBatchResponse> CheckStatus(string eTaxNo, string DocumentId);

   /// <summary>
   /// Address lookups narrow step by step: districts take a province code, sub-districts take a
   /// district code, and posts take a sub-district code.
   /// </summary>
   Task<List<ProvinceViewModel>> GetProvinces();
   Task<List<DistrictViewModel>> GetDistricts(string provinceCode);
   Task<List<SubDistrictViewModel>> GetSubDistricts(string districtCode);
   Task<List<PostViewModel>> GetPosts(string subDistrictCode);

   /// <summary>
   /// Rerun and download both address a stored request by its numeric id.
   /// </summary>
   Task<SendDataResponse> RerunRequestAsync(long id);
   Task<string> DownloadRequestRawDataAsync(long id);

   Task<SendDataResponse> ReGenerateDocument(ReGenerateDocumentDto reGenerateDocument);

   Task<SendDataResponse> RegeneratePdfAndXmlAsync(ReGenerateDocumentDto reGenerateDocument);
}
