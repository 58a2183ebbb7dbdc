/*
 * Imports an uploaded Excel workbook for one company. It converts the file into documents, merges
 * rows that share a document number and type, and validates them. It then writes a copy of the
 * workbook with Status and Reason columns, stores that copy in cloud storage, and charges credits.
 * Finally it publishes an import event for the documents that passed and records an import history
 * row. CreateTaskAsync drives the whole sequence and calls WriteValidationFeedbackAsync once
 * validation results have been joined back to their source rows. The order matters: the feedback
 * file is stored before any charge, and the history row is written last.
 */
using System.IO;
using System.Text;
using AutoMapper;
using EventBus.Abstractions;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Helpers;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using Exceptionless;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace valdaRia.Core.Generator.Services
{
    /// <summary>
    /// The primary constructor parameters are captured for the lifetime of the instance;
    /// optionsExcelMappingModel supplies the column numbers that both methods need for the Status
    /// and Reason cells.
    /// </summary>
    public class ExcelService(
        IEventBus eventBus,
        IMapper mapper,
        ISystemUser systemUser,
        IOptions<ExcelMappingModel> optionsExcelMappingModel,
        IStorageProviderFactory storageProviderFactory,
        ICompanyRepository companyRepository,
        IConvertorService convertorService,
        IValidationService validationService,
        ICoinService coinService,
        IFileImportHistoryRepository fileImportHistoryRepository,
        IETaxGoService valdaRiaService) : IExcelService
    {
        /// <summary>
        /// Anything thrown inside ends in the catch below, which returns a failed
        /// ValidationPaidResult instead of propagating. Early failures return before any storage or
        /// charging happens.
        /// </summary>
        public async Task<ValidationPaidResult> CreateTaskAsync(IFormFile file, string companyCode, CancellationToken cancellationToken)
        {
            try
            {
                // Tags and properties on each log entry let one upload be followed through the log
                // by company code and file name.
                ExceptionlessClient.Default.CreateLog("ExcelService", $"Excel upload started - {companyCode}", Exceptionless.Logging.LogLevel.Info)
                    .AddTags("MS Excel", "Import", "UploadStarted")
                    .SetProperty("CompanyCode", companyCode)
                    .SetProperty("FileName", file.FileName)
                    .Submit();

                // A null model is treated as a template mismatch, so the message points the user
                // at the Data worksheet and the column layout.
                var model = await convertorService
                    .ConvertExcelFileAsync(companyCode, file);

                if (model == null)
                {
                    ExceptionlessClient.Default.CreateLog("ExcelService", $"Excel conversion returned null - {companyCode}", Exceptionless.Logging.LogLevel.Error)
                        .AddTags(LogTagGroup.ExcelImport)
                        .SetProperty("FileName", file.FileName)
                        .Submit();
                    return new ValidationPaidResult
                    {
                        Validate = false,
                        ErrorMessage = "Invalid Excel Template: Unable to parse file. Please check if the worksheet 'Data' exists and columns match the template."
                    };
                }

                // An empty list means the workbook parsed but yielded no usable rows.
                if (model.DeliveryModels.Count <= 0)
                {
                    ExceptionlessClient.Default.CreateLog("ExcelService", $"No delivery models found - {companyCode}", Exceptionless.Logging.LogLevel.Error)
                        .AddTags(LogTagGroup.ExcelImport)
                        .SetProperty("FileName", file.FileName)
                        .SetProperty("ModelIsNull", false)
                        .Submit();
                    return new ValidationPaidResult
                    {
                        Validate = false,
                        ErrorMessage = "Invalid Excel Template: No data rows found or data format is incorrect."
                    };
                }

                // Counts distinct (Id, TypeCode) pairs before duplicates are merged. For example,
                // rows carrying A/380, A/380 and B/380 give 2, and that value becomes TotalRecord
                // on the history row.
                var totalDocuments = model.DeliveryModels
                    .SelectMany(it => it.Documents) // Flatten nested list
                    .GroupBy(it => new { it.Header.ExchangedDocument.Id, it.Header.ExchangedDocument.TypeCode })
                    .Count();

                // Every DeliveryModel must have at least one document, because grouping reads
                // Documents[0]. Each group keeps the first entry's header, details and remark, but
                // concatenates all entries' ExcelMetadata so every source row can still receive
                // feedback.
                model.DeliveryModels = [.. model.DeliveryModels
                    .GroupBy(it => new { it.Documents[0].Header.ExchangedDocument.Id, it.Documents[0].Header.ExchangedDocument.TypeCode })
                    .Select(g => new DeliveryModel
                    {
                        eTaxNo = g.First().eTaxNo,
                        DeliveryInfo = g.First().DeliveryInfo,
                        RefDocumentNo = g.First().RefDocumentNo,
                        Documents =
                        [
                            new Document()
                            {
                                Header = g.First().Documents[0].Header,
                                Details = g.First().Documents[0].Details,
                                ExcelMetadata = [.. g.SelectMany(it => it.Documents[0].ExcelMetadata)],
                                Remark = g.First().Documents[0].Remark
                            }
                        ]
                    })];

                // The validation output is mapped into the result type returned to the caller;
                // Items then holds one entry per validated document.
                var result = mapper.Map<ValidationPaidResult>(await validationService.Validation(model));
                if (result == null)
                {
                    ExceptionlessClient.Default.CreateLog("ExcelService", $"Validation result is null - {companyCode}", Exceptionless.Logging.LogLevel.Error)
                        .AddTags(LogTagGroup.ExcelImport)
                        .SetProperty("CompanyCode", companyCode)
                        .SetProperty("FileName", file.FileName)
                        .Submit();
                    return new ValidationPaidResult
                    {
                        Validate = false,
                        ErrorMessage = "Validation service returned null result."
                    };
                }

                // Merged documents carry more than one metadata entry, which is how duplicates are
                // detected here. For rows 5 and 9 the warning reads "Duplicate document number
                // found in row 5, row 9", placed ahead of any existing warning.
                if (result.Items != null)
                {
                    foreach (var item in result.Items)
                    {
                        // Matching uses the same (Id, TypeCode) pair that the grouping above used,
                        // so each item finds the single merged document for its key.
                        var document = model.DeliveryModels.SelectMany(dm => dm.Documents).FirstOrDefault(d =>
                            d.Header.ExchangedDocument.Id == item.DocumentNo &&
                            d.Header.ExchangedDocument.TypeCode == item.DocumentType);

                        if (document != null && document.ExcelMetadata.Count > 1)
                        {
                            var duplicateRows = document.ExcelMetadata
                                .Select(m => m.ExcelRowIndex)
                                .Distinct()
                                .OrderBy(r => r)
                                .ToList();

                            var rowStr = string.Join(", ", duplicateRows.Select(r => $"row {r}"));
                            var warning = $"Duplicate document number found in {rowStr}. Only the first occurrence will be processed.";

                            item.WarningMessage = string.IsNullOrEmpty(item.WarningMessage)
                                ? warning
                                : warning + "\n" + item.WarningMessage;
                        }
                    }
                }


                // This query is deferred, so it is re-run every time it is enumerated: in the
                // feedback writer, in both counts below and in the filter over documents. Because
                // of the `!` on Items, a null Items makes Join throw, which ends in the outer
                // catch.
                var feedbackObject = model.DeliveryModels
                    .SelectMany(it => it.Documents)
                    .Join(result.Items!,
                        doc => new { doc.Header.ExchangedDocument.Id, doc.Header.ExchangedDocument.TypeCode },
                        item => new { Id = item.DocumentNo, TypeCode = item.DocumentType },
                        (doc, item) => new ExcelImportFeedbackModel
                        {
                            ExcelMetadata = doc.ExcelMetadata,
                            DocumentNo = item.DocumentNo,
                            DocumentType = item.DocumentType,
                            Validate = item.Validate,
                            ValidateEmail = item.ValidateEmail,
                            ValidateSms = item.ValidateSms,
                            ErrorMessage = item.ErrorMessage,
                            WarningMessage = item.WarningMessage
                        });
                // The feedback workbook is built before the company lookup. A missing company
                // therefore discards it without storing anything.
                var feedbackFile = await WriteValidationFeedbackAsync(file, feedbackObject);

                // One version 7 GUID names both the stored feedback file and the history row, and
                // is returned to the caller as HistoryId.
                var r2Filename = Guid.CreateVersion7();
                var company = await companyRepository.GetByCompanyCode(companyCode);
                // Failing here returns before anything is stored, charged or published.
                if (company == null)
                {
                    ExceptionlessClient.Default.CreateLog("ExcelService", $"Company not found - {companyCode}", Exceptionless.Logging.LogLevel.Error)
                        .AddTags(LogTagGroup.ExcelImport)
                        .SetProperty("CompanyCode", companyCode)
                        .SetProperty("FileName", file.FileName)
                        .Submit();
                    return new ValidationPaidResult
                    {
                        Validate = false,
                        ErrorMessage = $"Company with code '{companyCode}' not found in the system."
                    };
                }

                // The storage provider is created for this company, and the file goes under that
                // company's TaxId in an excelHistory folder.
                var provider = await storageProviderFactory.CreateCloudFlareStorageProviderAsync(company, company.TaxId);
                var isSaved = await provider
                    .WriteAsync(companyCode, StorageR2PreFix.Document, $"{company.TaxId}/excelHistory/{r2Filename}.xlsx", feedbackFile, cancellationToken);
                // If storage fails, the mapped result comes back without a HistoryId. No credits
                // are charged, no event is published and no history row is written.
                if (!isSaved)
                {
                    ExceptionlessClient.Default.CreateLog("ExcelService", $"Failed to upload history - {companyCode}", Exceptionless.Logging.LogLevel.Error)
                        .AddTags(LogTagGroup.ExcelImport)
                        .Submit();
                    return result;
                }

                // HistoryId is set only after a successful store, so it always refers to a file
                // that was written.
                result.HistoryId = r2Filename;

                // Both counts are per merged document, not per row. Two duplicate rows that
                // validate count as one success.
                var successCount = feedbackObject.Count(it => it.Validate);
                var failedCount = feedbackObject.Count(it => !it.Validate);

                // Create DataImportModel for pending documents
                model = new DataImportModel
                {
                    DeliveryModels = [.. model.DeliveryModels.Select(it => new DeliveryModel
                        {
                            eTaxNo = it.eTaxNo,
                            DeliveryInfo = it.DeliveryInfo,
                            RefDocumentNo = it.RefDocumentNo,
                            Documents = [.. it.Documents.Where(doc => feedbackObject.Any(obj => obj.DocumentNo == doc.Header.ExchangedDocument.Id && obj.DocumentType == doc.Header.ExchangedDocument.TypeCode && obj.Validate))]
                        }).Where(it => it.Documents.Count > 0)],
                    InputFileName = model.InputFileName,
                    DateCycle = model.DateCycle,
                };

                // CoinUsed stays at its default unless the charging branch below assigns it.
                var newHistory = new FileImportHistory
                {
                    FileName = r2Filename.ToString(),
                    InputFileName = Path.GetFileNameWithoutExtension(file.FileName),
                    FileExtension = Path.GetExtension(file.FileName),
                    CompanyCode = companyCode,
                    TotalRecord = totalDocuments,
                    SuccessQty = successCount,
                    FailQty = failedCount,
                };

                // These counts include documents that the next filter removes as skipped, so they
                // describe the whole file rather than what is charged.
                result.SuccessQty = successCount;
                result.FailedQty = failedCount;

                // Builds on the model that holds only validated documents and also drops any
                // document with a row flagged SkipDocument. What remains is the set that gets
                // charged and published.
                model = new DataImportModel
                {
                    DeliveryModels = [.. model.DeliveryModels.Select(dm => new DeliveryModel
                        {
                            eTaxNo = dm.eTaxNo,
                            DeliveryInfo = dm.DeliveryInfo,
                            RefDocumentNo = dm.RefDocumentNo,
                            Documents = [.. dm.Documents.Where(doc => doc.ExcelMetadata.All(it => !it.SkipDocument))]
                        }).Where(it => it.Documents.Count > 0)],
                    InputFileName = model.InputFileName,
                    DateCycle = model.DateCycle,
                };


                // When no document survives both filters, charging and publishing are skipped. The
                // method still marks the result paid and valid and writes the history row.
                if (model.DeliveryModels.SelectMany(it => it.Documents).Any())
                {
                    int coin;
                    // An access level of 99 skips the charge entirely and records zero coins used.
                    if (systemUser != null && systemUser.AccessLevel == 99)
                    {
                        ExceptionlessClient.Default.CreateLog("ExcelService", $"Admin bypass excel upload - {companyCode}", Exceptionless.Logging.LogLevel.Info)
                            .AddTags("MS Excel", "Import", "AdminBypass")
                            .SetProperty("AdminUserId", systemUser?.UserId)
                            .Submit();
                        coin = 0;
                    }
                    else
                    {
                        // CalculateAndPay receives the filtered model, so only validated,
                        // non-skipped documents are priced.
                        coin = await coinService.CalculateAndPay(companyCode, model, "ImportExcel", cancellationToken);
                        ExceptionlessClient.Default.CreateLog("ExcelService", $"User excel upload - {companyCode}", Exceptionless.Logging.LogLevel.Info)
                            .AddTags("MS Excel", "Import", "UserUpload")
                            .SetProperty("UserId", systemUser?.UserId)
                            .Submit();

                        // A return of -1 stops the import with IsPaid false. No event is published
                        // and no history row is written, although the feedback file is already
                        // stored.
                        if (coin == -1)
                        {
                            result.IsPaid = false;
                            return result;
                        }
                    }

                    newHistory.CoinUsed = coin;
                    // The event carries the filtered model, so downstream consumers see only
                    // documents that passed validation and were not skipped.
                    var importEvent = new ImportExcelEvent(new DataImportEventModel
                    {
                        Data = model!,
                        UserType = UserHistoryType.Import,
                        UserId = systemUser?.UserId ?? string.Empty
                    });
                    // The feedback file is already stored and credits already charged at this
                    // point; a publish failure is logged, the history row recording the charge is
                    // written, and the failure is rethrown for the outer catch to turn into a
                    // failed result.
                    try
                    {
                        await eventBus.PublishAsync(importEvent, true, cancellationToken);
                        // A feature-usage entry records each successful publish together with the
                        // event payload.
                        ExceptionlessClient.Default.CreateFeatureUsage("[Publish] ImportExcelEvent - valdaRia Web")
                            .AddTags(LogTagGroup.SendJsonFromModal)
                            .AddObject(importEvent, "importEvent")
                            .Submit();
                    }
                    catch (Exception ex)
                    {
                        ex.ToExceptionless()
                            .AddTags(LogTagGroup.SendJsonFromModal)
                            .AddObject(importEvent, "importEvent")
                            .Submit();
                        await fileImportHistoryRepository.CreateHistoryAsync(newHistory);
                        throw;
                    }
                }

                // Validate is forced to true even if some documents failed. Per-document outcomes
                // stay in Items, SuccessQty and FailedQty.
                result.IsPaid = true;
                result.Validate = true;
                // A failed history insert is only logged, and the caller still receives a
                // successful result.
                var isHistoryCreated = await fileImportHistoryRepository.CreateHistoryAsync(newHistory);
                if (!isHistoryCreated)
                {
                    ExceptionlessClient.Default.CreateLog("ExcelService", $"Failed to create history - {companyCode}", Exceptionless.Logging.LogLevel.Error)
                        .AddTags(LogTagGroup.ExcelImport)
                        .AddObject(newHistory, "history")
                        .Submit();
                }

                return result;
            }
            catch (Exception ex)
            {
                // Collects the outer and inner exception type and message into one text block,
                // which is attached to the log entry as DetailedError.
                var detailedError = new StringBuilder();
                detailedError.AppendLine($"Error Type: {ex.GetType().FullName}");
                detailedError.AppendLine($"Message: {ex.Message}");
                if (ex.InnerException != null)
                {
                    detailedError.AppendLine($"Inner Exception: {ex.InnerException.GetType().FullName}");
                    detailedError.AppendLine($"Inner Message: {ex.InnerException.Message}");
                }

                // The null-conditional on file keeps the logging itself from throwing while the
                // method handles an earlier failure.
                ex.ToExceptionless()
                    .AddTags(LogTagGroup.ExcelImport)
                    .SetProperty("CompanyCode", companyCode)
                    .SetProperty("FileName", file?.FileName)
                    .SetProperty("ExceptionType", ex.GetType().FullName)
                    .SetProperty("ExceptionMessage", ex.Message)
                    .SetProperty("StackTrace", ex.StackTrace)
                    .SetProperty("InnerException", ex.InnerException?.ToString())
                    .SetProperty("Source", ex.Source)
                    .SetProperty("DetailedError", detailedError.ToString())
                    .Submit();
                // The exception message is passed through in the returned error text.
                return new ValidationPaidResult
                {
                    Validate = false,
                    ErrorMessage = "Exception occurred: " + ex.Message
                };
            }
        }

        /// <summary>
        /// Produces a modified copy of the uploaded workbook as bytes; the uploaded file itself is
        /// only read.
        /// </summary>
        private async Task<byte[]> WriteValidationFeedbackAsync(IFormFile file, IEnumerable<ExcelImportFeedbackModel> feedbacks)
        {
            // The upload is copied into a MemoryStream, and Position is reset to 0 so the package
            // reads the workbook from its first byte.
            using var originalMemoryStream = new MemoryStream();
            await file.CopyToAsync(originalMemoryStream);
            originalMemoryStream.Position = 0;

            using var package = new ExcelPackage(originalMemoryStream);
            // Clears data validation rules on every worksheet so the new Status and Reason values
            // are not held to the template's cell constraints.
            foreach (var worksheet in package.Workbook.Worksheets)
            {
                worksheet.DataValidations.Clear();
            }
            // Feedback is written only to the worksheet named Data, with headers in row 1 at the
            // configured columns.
            var data = package.Workbook.Worksheets["Data"];
            data.Cells[1, optionsExcelMappingModel.Value.ValidationStatus].Value = "Status";
            data.Cells[1, optionsExcelMappingModel.Value.ValidationReason].Value = "Reason";

            foreach (var feedback in feedbacks)
            {
                // If any row of a document is skipped, every row of that document is reported as a
                // successful skip, whatever its validation outcome.
                var isSkipped = feedback.ExcelMetadata.Any(it => it.SkipDocument);
                foreach (var metadata in feedback.ExcelMetadata)
                {
                    var row = metadata.ExcelRowIndex;
                    var status = feedback.Validate ? "Success" : "Failed";

                    // Error and warning texts pass through ValidationHelper.ExcelMapErrorMessage
                    // and are joined by a newline. The warning alone is used when there is no
                    // error text.
                    var reason = ValidationHelper.ExcelMapErrorMessage(feedback.ErrorMessage);
                    if (!string.IsNullOrEmpty(feedback.WarningMessage))
                    {
                        var warningText = ValidationHelper.ExcelMapErrorMessage(feedback.WarningMessage);
                        reason = string.IsNullOrEmpty(reason) ? warningText : reason + "\n" + warningText;
                    }

                    if (isSkipped)
                    {
                        // The skip note is placed first, so the Reason cell begins with it.
                        reason = string.Join('\n', "Skipped (Document No. and Type already succeeded)", reason);
                        status = "Success";
                    }

                    data.Cells[row, optionsExcelMappingModel.Value.ValidationStatus].Value = status;
                    data.Cells[row, optionsExcelMappingModel.Value.ValidationReason].Value = reason;
                    // Row height grows by 15 for each line of reason text. A reason containing two
                    // newlines gets height 45.
                    data.Row(row).Height = 15 * (reason.Count(it => it == '\n') + 1);
                    data.Row(row).Style.VerticalAlignment = ExcelVerticalAlignment.Bottom;
                    // The Reason column width and wrap setting are the same on every pass, so
                    // setting them once per row gives the same final layout.
                    data.Column(optionsExcelMappingModel.Value.ValidationReason).Width = 50;
                    data.Column(optionsExcelMappingModel.Value.ValidationReason).Style.WrapText = true;
                }
            }

            // The package is saved into a separate stream, and its bytes become the file stored by
            // the caller.
            using var finalMemoryStream = new MemoryStream();
            package.SaveAs(finalMemoryStream);
            return finalMemoryStream.ToArray();
        }
    }
}
