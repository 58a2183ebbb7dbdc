/*
 * Declares conversions between the generator's DataImportModel and other forms. Inbound, it takes
 * raw strings, single-header models, JSON objects, several integration sources' settings and
 * records, and uploaded spreadsheet files. Outbound, it produces CSV bytes, a CSV export flag and
 * PDF models. Most members are asynchronous and return a DataImportModel.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Models;
using Microsoft.AspNetCore.Http;

namespace valdaRia.Core.Generator.Interfaces
{
    public interface IConvertorService
    {
        Task<bool> ExportCsv(DataImportModel dataImport);
        Task<DataImportModel> ConvertStandardModel(string data);
        Task<DataImportModel> ConvertStandardModel(DataImportModelOneHeader data);
        Task<DataImportModel> ConvertStandardModel(D365IntegrationScenario scenario, List<D365SalesInvoices> invoices, CancellationToken cancellationToken);
        Task<DataImportModel> ConvertStandardModel(FlowAccountIntegrationSetting setting,  List<FlowAccountTaxInvoice> invoices, CancellationToken cancellationToken);
        Task<DataImportModel> ConvertStandardModel(ShopeeIntegrationSetting setting, ShopeeGetOrderDetail orders, ShopeeGetBuyerInvoiceInfo buyerInvoiceInfo, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the other integration overloads, voucher and cancellationToken are optional here,
        /// so callers can omit both.
        /// </summary>
        Task<DataImportModel> ConvertStandardModel(LazadaIntegrationSetting setting, LazadaOrder order, List<LazadaOrderItem> orderItems, List<LazadaTransactionDetail> transactions, LazadaVoucher voucher = null, CancellationToken cancellationToken = default);
        Task<DataImportModel> ConvertStandardModelFromXlsx(IFormFile xlsx,string companyCode);
        /// <summary>
        /// Takes the same company code and spreadsheet file as ConvertStandardModelFromXlsx, but in
        /// the opposite parameter order.
        /// </summary>
        Task<DataImportModel> ConvertExcelFileAsync(string companyCode, IFormFile xlsx);
        Task<PdfGenModel> ConvertToPdf(Document data, string languageType);
        Task<byte[]> ConvertCsv(DataImportModel rawData);
        /// <summary>
        /// This is the only synchronous conversion, and it returns the model interface rather than
        /// the concrete DataImportModel.
        /// </summary>
        IDataImportModel ConvertDataImportModel(JObject data);
        Task<DataImportModel> ConvertJsonToImportModel(string rawData);
    }
}
