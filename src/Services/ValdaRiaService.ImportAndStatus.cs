/*
 * Accepts import payloads for preview, sending and batch import, answers status queries, serves
 * address lookups, and replays logged requests. Preview and send entry points convert the incoming
 * data into a standard DataImportModel before forwarding to the shared SendJson and
 * SendJsonPreview overloads. ImportData validates a whole batch and stamps one shared eTaxNo on
 * every item. It then registers a single job task and publishes one ImportDataEvent per item.
 * Batch and CheckStatus turn a stored JobStatus into reason text, and both write a request log
 * entry. RerunRequestAsync reloads a logged raw JSON body and sends it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using AutoMapper;
using EventBus.Abstractions;
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.Addresses;
using valdaRia.Core.Domain.ViewModels.JobTaskDetailHistory;
using valdaRia.Core.Generator.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Domain.Core.Dtos;
using Exceptionless;
using valdaRia.Domain.Core.Models;
using Solrabex.Hsm.Domain;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TKSLibrary;

namespace valdaRia.Core.Generator.Services
{
    public partial class ValdaRiaService : IETaxGoService
    {
        /// <summary>
        /// Logs the raw payload to Exceptionless at Info level before any conversion. It then
        /// chooses the overload from the runtime type that ConvertToDataImportModel returns: a
        /// one-header model goes through standard conversion first, and anything else is passed on
        /// as DataImportModel. Any exception, including one from conversion, becomes a failed
        /// SendDataResponse that carries only the exception message.
        /// </summary>
        public async Task<SendDataResponse> SendJsonPreview(JObject data)
        {
            try
            {
                #region Log JObject data

                ExceptionlessClient.Default
                    .CreateLog(nameof(SendJsonPreview), Exceptionless.Logging.LogLevel.Info)
                    .SetMessage("Starting to send data to preview.")
                    .AddObject(data, "Data")
                    .SetSource(nameof(SendJsonPreview))
                    .AddTags(nameof(SendJsonPreview))
                    .Submit();

                #endregion

                IDataImportModel import = ConvertorService.ConvertToDataImportModel(data);

                if (import is DataImportModelOneHeader dataOneHeader)
                {
                    return await SendJsonPreview(dataOneHeader);
                }

                // The as-cast yields null when the converted model is not a DataImportModel, and
                // that null is what the overload receives.
                return await SendJsonPreview(import as DataImportModel);
            }
            catch (Exception ex)
            {
                return new SendDataResponse() { IsSuccess = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// Converts the one-header shape into the standard model and forwards every option
        /// unchanged. Unlike the preview path there is no catch here, so conversion errors reach
        /// the caller.
        /// </summary>
        public async Task<SendDataResponse> SendJson(DataImportModelOneHeader data, string module = nameof(SendJson), bool isBatch = false,
    byte[] pdfFile = null, byte[] xmlFile = null, EventUserImportModel userImportModel = null)
        {
            var standardModel = await convertorService.ConvertStandardModel(data);
            return await SendJson(standardModel, module, isBatch, pdfFile, xmlFile, userImportModel);
        }

        /// <summary>
        /// Preview counterpart of the one-header SendJson: a conversion or preview failure comes
        /// back as IsSuccess false with the exception message rather than being thrown.
        /// </summary>
        public async Task<SendDataResponse> SendJsonPreview(DataImportModelOneHeader data)
        {
            try
            {
                var standardModel = await convertorService.ConvertStandardModel(data);

                return await SendJsonPreview(standardModel);
            }
            catch (Exception ex)
            {
                return new SendDataResponse() { IsSuccess = false, ErrorMessage = ex.Message };
            }
        }

        /// <summary>
        /// Only reorders the arguments to fit the overload that takes the files before the batch
        /// flag and module name.
        /// </summary>
        public async Task<SendDataResponse> SendJson(DataImportModel data, string module = nameof(SendJson), bool isBatch = false,
            byte[] pdfFile = null, byte[] xmlFile = null, EventUserImportModel userImportModel = null)
        {
            return await SendJson(data, pdfFile, xmlFile, isBatch, module, userImportModel);
        }

        /// <summary>
        /// Checks the whole batch before any side effect: one shared TemplateToken, distinct
        /// document ids, then per-item validation. The first failure returns IsValidate false. Only
        /// when every check passes is a job task stored and are events published.
        /// </summary>
        public async Task<ImportDataResponse> ImportData(List<SendDataRequestModel> datas)
        {
            ImportDataResponse importDataResponse = new();
            // Reads just the first delivery and its first document of each item; an item with an
            // empty delivery or document list throws here instead of returning a message. Empty
            // ids are dropped before Distinct, so ids A, A and an empty one give [A], and 1
            // against 3 items fails the duplicate check.
            var documentIds = datas.Where(w => !string.IsNullOrEmpty(w.RawData.DeliveryModels[0].Documents[0].Header.ExchangedDocument.Id)).Select(s => s.RawData.DeliveryModels[0].Documents[0].Header.ExchangedDocument.Id).ToList().Distinct().ToList();

            //check templatetoken must the same
            var templateTokenMustTheSame = datas
                .Where(w => !string.IsNullOrEmpty(w.RawData.DeliveryModels[0].DeliveryInfo.TemplateToken))
                .Select(s => s.RawData.DeliveryModels[0].DeliveryInfo.TemplateToken)
                .Distinct()   // select distinct TemplateToken
                .ToList();

            // Empty tokens are filtered out first. Tokens T1, T1 and an empty one give [T1] and
            // pass. All-empty tokens give a count of 0 and two different tokens give 2, and both
            // are rejected.
            if (templateTokenMustTheSame.Count != 1)
            {
                importDataResponse.IsValidate = false;
                importDataResponse.ErrorMessage = "TemplateToken must be the same";
                return importDataResponse;
            }

            if (documentIds.Count != datas.Count)
            {
                importDataResponse.IsValidate = false;
                importDataResponse.ErrorMessage = "Document id is duplicate";
                return importDataResponse;
            }

            //validate
            string eTaxNo = Guid.CreateVersion7().ToString();
            // Stops at the first invalid index. Items before it already have eTaxNo written into
            // their RawData, so the response clears ETaxNo and DocumentId rather than returning
            // partial values.
            for (int i = 0; i < datas.Count; i++)
            {
                ValidationResult validationResult = await validateService.Validation(datas[i].RawData);

                if (!validationResult.Validate)
                {
                    importDataResponse.IsValidate = false;
                    importDataResponse.ErrorMessage = $"Raw data index[{i}] {validationResult.ErrorMessage}";
                    importDataResponse.ETaxNo = null;
                    importDataResponse.DocumentId = null;
                    return importDataResponse;
                }

                datas[i].RawData.DeliveryModels[0].eTaxNo = eTaxNo;

                importDataResponse.ETaxNo = eTaxNo;

                // Document ids are collected in input order, one per item, matching the ids
                // checked for duplicates above.
                importDataResponse.DocumentId.Add(datas[i].RawData.DeliveryModels[0].Documents[0].Header.ExchangedDocument.Id);
            }

            // The job task is stored before any event goes on the bus, so the record for this
            // eTaxNo exists before an ImportDataEvent is published.
            await jobTaskService.AddTask(datas, eTaxNo);

            // Publishes every item concurrently. If any publish throws, WhenAll faults and the
            // exception leaves ImportData after the task was already added.
            await Task.WhenAll(datas.Select(data => eventBus.PublishAsync(new ImportDataEvent(data))));

            importDataResponse.IsValidate = true;
            return importDataResponse;
        }

        /// <summary>
        /// Looks up the job task by the eTaxNo that ImportData returned and maps its status to a
        /// reason. Only Completed sets IsSuccess to true. Every call is logged, including calls
        /// with a malformed id.
        /// </summary>
        public async Task<CheckBatchResponse> Batch(string batchId)
        {
            CheckBatchResponse response = new();
            response.IsSuccess = false;

            // Only the length is checked, and 36 matches a hyphenated GUID string; the content is
            // not parsed. A null batchId throws here.
            if (batchId.Length != 36)
            {
                response.Reason = "Invalid batch id";
            }
            else
            {
                var jobTask = await jobTaskService.GetTaskById(batchId);
                // With no matching task the status is null, and the switch falls through to the
                // default "Could not find batch".
                var jobStatus = jobTask?.JobStatus;

                switch (jobStatus)
                {
                    case JobStatus.WaitingJsonSchemaValidation:
                        response.Reason = "Waiting for validate schema Json";
                        break;
                    case JobStatus.WaitingXmlGeneration:
                        response.Reason = "Waiting for generate XML";
                        break;
                    case JobStatus.WaitingXmlSignature:
                        response.Reason = "Waiting for sign XML";
                        break;
                    case JobStatus.WaitingPdfGeneration:
                        response.Reason = "Waiting for generate PDF";
                        break;
                    case JobStatus.WaitingPdfSignature:
                        response.Reason = "Waiting for sign PDF";
                        break;
                    case JobStatus.WaitingTransferToOutbox:
                        response.Reason = "Waiting for transfer to outbox";
                        break;
                    case JobStatus.ErrorJsonSchemaValidation:
                        response.Reason = "Error validate schema Json";
                        break;
                    case JobStatus.ErrorXmlValidation:
                        response.Reason = "Error generate XML";
                        break;
                    case JobStatus.ErrorSignXml:
                        response.Reason = "Error sign XML";
                        break;
                    case JobStatus.ErrorPdfGeneration:
                        response.Reason = "Error generate PDF";
                        break;
                    case JobStatus.ErrorPdfSignature:
                        response.Reason = "Error sign PDF";
                        break;
                    case JobStatus.ErrorTransferToOutbox:
                        response.Reason = "Error transfer to outbox";
                        break;
                    case JobStatus.Completed:
                        response.IsSuccess = true;
                        response.Reason = "Batch completed";
                        break;
                    default:
                        response.Reason = "Could not find batch";
                        break;
                }
            }

            // Records the check under the action "CheckBatch", keyed by the id, with the reason
            // text as the logged message.
            await requestLogService.AddRequestLog("CheckBatch", batchId, null, new Domain.Models.Response()
            {
                IsSuccess = response.IsSuccess,
                ErrorMessage = response.Reason,
            });

            return response;
        }

        /// <summary>
        /// Same mapping as Batch, but for one document within an eTaxNo, read from its job task
        /// detail record.
        /// </summary>
        public async Task<CheckBatchResponse> CheckStatus(string eTaxNo, string DocumentId)
        {
            CheckBatchResponse response = new();
            response.IsSuccess = false;

            // Validates eTaxNo by length only; the message text says batch id because it reuses
            // the Batch wording.
            if (eTaxNo.Length != 36)
            {
                response.Reason = "Invalid batch id";
            }
            else
            {
                var jobTaskDetail = await jobTaskDetailRepository.GetByKey(eTaxNo, DocumentId);
                // This early return skips the request log, so lookups for an unknown eTaxNo and
                // document pair are not recorded, while malformed ids and found documents are.
                if (jobTaskDetail is null)
                {
                    response.Reason = "Could not find eTaxNo or Document";
                    return response;
                }

                var jobStatusId = jobTaskDetail.StatusId;
                // StatusId is stored as an int, so each case casts the enum member; any other
                // value falls to the default branch.
                switch (jobStatusId)
                {
                    case (int)JobStatus.WaitingJsonSchemaValidation:
                        response.Reason = "Waiting for validate schema Json";
                        break;
                    case (int)JobStatus.WaitingXmlGeneration:
                        response.Reason = "Waiting for generate XML";
                        break;
                    case (int)JobStatus.WaitingXmlSignature:
                        response.Reason = "Waiting for sign XML";
                        break;
                    case (int)JobStatus.WaitingPdfGeneration:
                        response.Reason = "Waiting for generate PDF";
                        break;
                    case (int)JobStatus.WaitingPdfSignature:
                        response.Reason = "Waiting for sign PDF";
                        break;
                    case (int)JobStatus.WaitingTransferToOutbox:
                        response.Reason = "Waiting for transfer to outbox";
                        break;
                    case (int)JobStatus.ErrorJsonSchemaValidation:
                        response.Reason = "Error validate schema Json";
                        break;
                    case (int)JobStatus.ErrorXmlValidation:
                        response.Reason = "Error generate XML";
                        break;
                    case (int)JobStatus.ErrorSignXml:
                        response.Reason = "Error sign XML";
                        break;
                    case (int)JobStatus.ErrorPdfGeneration:
                        response.Reason = "Error generate PDF";
                        break;
                    case (int)JobStatus.ErrorPdfSignature:
                        response.Reason = "Error sign PDF";
                        break;
                    case (int)JobStatus.ErrorTransferToOutbox:
                        response.Reason = "Error transfer to outbox";
                        break;
                    case (int)JobStatus.Completed:
                        response.IsSuccess = true;
                        response.Reason = "Batch completed";
                        break;
                    default:
                        response.Reason = "Could not find batch";
                        break;
                }
            }

            await requestLogService.AddRequestLog("CheckStatus", eTaxNo, null, new Domain.Models.Response()
            {
                IsSuccess = response.IsSuccess,
                ErrorMessage = response.Reason,
            });

            return response;
        }

        /// <summary>
        /// The four lookups form a hierarchy: provinces, then districts by provinceCode,
        /// sub-districts by districtCode, and posts by subDistrictCode. Each one maps the
        /// repository list to view models through AutoMapper without filtering.
        /// </summary>
        public async Task<List<ProvinceViewModel>> GetProvinces()
        {
            var provinces = await provinceRepository.GetProvinces();
            return mapper.Map<List<ProvinceViewModel>>(provinces);
        }

        public async Task<List<DistrictViewModel>> GetDistricts(string provinceCode)
        {
            var districts = await districtRepository.GetDistricts(provinceCode);
            return mapper.Map<List<District>, List<DistrictViewModel>>(districts);
        }

        public async Task<List<SubDistrictViewModel>> GetSubDistricts(string districtCode)
        {
            var subDistricts = await subDistrictRepository.GetSubDistricts(districtCode);
            return mapper.Map<List<SubDistrict>, List<SubDistrictViewModel>>(subDistricts);
        }

        public async Task<List<PostViewModel>> GetPosts(string subDistrictCode)
        {
            var posts = await postRepository.GetPosts(subDistrictCode);
            return mapper.Map<List<Post>, List<PostViewModel>>(posts);
        }

        /// <summary>
        /// Task.Yield makes the method return to its caller before any trimming starts. The return
        /// values of ObjectHelper are discarded, so the result depends on the calls acting on the
        /// objects passed in. Only the listed header and detail parts are touched, and the same
        /// delivery reference is returned.
        /// </summary>
        private static async Task<DeliveryModel> TrimAllString(DeliveryModel delivery)
        {
            await Task.Yield();

            _ = ObjectHelper.TrimAllString(delivery.DeliveryInfo);
            foreach (var document in delivery.Documents)
            {
                _ = ObjectHelper.TrimAllString(document.Header.ExchangedDocument);
                _ = ObjectHelper.TrimAllString(document.Header.SellerTradeParty);
                _ = ObjectHelper.TrimAllString(document.Header.BuyerTradeParty);
                _ = ObjectHelper.TrimAllString(document.Header.AdditionalReferencedDocument);
                _ = ObjectHelper.TrimAllString(document.Header.ApplicableTradeTax);
                _ = ObjectHelper.TrimAllString(document.Header.SpecifiedTradeAllowance);
                _ = ObjectHelper.TrimAllString(document.Header.SpecifiedTradeCharge);
                _ = ObjectHelper.TrimAllString(document.Header.SpecifiedTradeSettlementHeaderMonetarySummation);
                foreach (var detail in document.Details)
                {
                    _ = ObjectHelper.TrimAllString(detail.IncludedSupplyChainTradeLineItem);
                    _ = ObjectHelper.TrimAllString(detail.ApplicableTradeTax);
                    _ = ObjectHelper.TrimAllString(detail.SpecifiedTradeAllowance);
                    _ = ObjectHelper.TrimAllString(detail.SpecifiedTradeSettlementMonetarySummation);
                }
            }
            return delivery;
        }

        /// <summary>
        /// Returns null rather than a failed response when no log has this id. Otherwise the logged
        /// action is reused as the module, and a null IsBatch is treated as false.
        /// </summary>
        public async Task<SendDataResponse> RerunRequestAsync(long id)
        {
            var log = await requestLogService.GetLogById(id);
            if (log == null)
            {
                return null;
            }

            using StringReader reader = new(log.RawData);
            using var jsonReader = new JsonTextReader(reader);
            // Keeps date-like strings as plain strings instead of letting Json.NET turn them into
            // DateTime, so the replayed payload matches the logged text.
            jsonReader.DateParseHandling = DateParseHandling.None;
            var jsonObj = await JObject.LoadAsync(jsonReader);
            return await SendJson(jsonObj, log.Action, log.IsBatch ?? false);
        }

        /// <summary>
        /// Returns the stored request body exactly as logged, or null for an unknown id.
        /// </summary>
        public async Task<string> DownloadRequestRawDataAsync(long id)
        {
            var log = await requestLogService.GetLogById(id);
            if (log == null)
            {
                return null;
            }

            return log.RawData;
        }

        /// <summary>
        /// Keeps the part before the first hyphen and lowercases it: "en-US" gives "en" and "TH"
        /// gives "th". Null or whitespace input falls back to "th". Only '-' splits, so "en_US"
        /// becomes "en_us".
        /// </summary>
        private static string ConvertLanguageCode(string fullLanguageCode)
        {
            if (string.IsNullOrWhiteSpace(fullLanguageCode))
            {
                return "th"; // default fallback
            }

            var parts = fullLanguageCode.Split('-');
            return parts[0].ToLowerInvariant();
        }

        /// <summary>
        /// Reports IsSuccess true whenever queuing the regeneration job did not throw; an exception
        /// from the job service reaches the caller.
        /// </summary>
        public async Task<SendDataResponse> ReGenerateDocument(ReGenerateDocumentDto reGenerateDocument)
        {
            await RegeneratePdfAndXmlAsync(reGenerateDocument);
            return new SendDataResponse
            {
                IsSuccess = true
            };
        }

        /// <summary>
        /// Only queues a regeneration job through jobTaskService and builds no files itself. It
        /// returns a response with none of its fields set.
        /// </summary>
        public async Task<SendDataResponse> RegeneratePdfAndXmlAsync(ReGenerateDocumentDto reGenerateDocument)
        {
            await jobTaskService.AddTaskReGenerate(reGenerateDocument);
            return new SendDataResponse();
        }
    }
}
