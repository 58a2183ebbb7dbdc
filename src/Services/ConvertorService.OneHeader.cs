/*
 * Converts a one-header import payload into a DataImportModel, logging the input first and then
 * turning each incoming document into its own delivery holding exactly that document.
 */
using Exceptionless;
using Exceptionless.Logging;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;

namespace valdaRia.Core.Generator.Services
{
    public partial class ConvertorService : IConvertorService
    {
        public async Task<DataImportModel> ConvertStandardModel(DataImportModelOneHeader data)
        {
            ExceptionlessClient.Default.CreateLog("ConvertStandardModel", LogLevel.Info)
                .SetMessage("Starting to Convert Standard Model.")
                .AddObject(data,"Data")
                .SetSource("ConvertStandardModel")
                .Submit();

            // Returns control to the caller here, so the conversion that follows runs as a
            // continuation; the method awaits nothing else.
            await Task.Yield();

            var model = new DataImportModel();
            foreach (var doc in data.Documents)
            {
                // A null remark compares as false and passes, while 2501 characters throws and
                // aborts the whole conversion, discarding deliveries already built.
                if(doc.Remark?.Length > 2500)
                {
                    throw new InvalidOperationException($"Remark field exceeds maximum length of 2500 characters. Current length: {doc.Remark.Length}");
                }

                // A fresh single-item list per document means documents are never grouped into a
                // shared delivery.
                var documents = new List<Document>();
                var document = new Document
                {
                    Header = doc.Header,
                    Details = doc.Details,
                    Remark = doc.Remark
                };
                documents.Add(document);

                var delivery = new DeliveryModel
                {
                    DeliveryInfo = doc.DeliveryInfo,
                    Documents = documents
                };
                // The reference number is copied only when the issue id has text; otherwise it
                // keeps DeliveryModel's default.
                if(!string.IsNullOrEmpty(doc.Header.AdditionalReferencedDocument.IssueAssignedId))
                {
                    delivery.RefDocumentNo = doc.Header.AdditionalReferencedDocument.IssueAssignedId;
                }
                model.DeliveryModels.Add(delivery);
            }
            return model;
        }
    }
}
