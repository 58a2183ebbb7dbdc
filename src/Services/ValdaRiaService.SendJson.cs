/*
 * Accepts an import of delivery models for document generation and rejects it early when it is
 * empty, when an attached PDF or XML file comes with more than one document, or when a real-time
 * (non-batch) call holds several deliveries. Input that passes is trimmed, given eTaxNo values and
 * template tokens, validated, and charged coins when the company and module require it. Generation
 * then runs once per distinct template token, and the results are merged into one SendDataResponse
 * that is written to the request log. Successful batches leave a .done marker file, and successful
 * runs with a PDF raise completed-status webhooks for each job task detail found.
 */
using System.Buffers;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Xml.Schema;
using System.Xml.Serialization;
using AutoMapper;
using valdaRia.Core.Domain;
using valdaRia.Core.Domain.Constants;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.JobTaskDetailHistory;
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Core.Storage;
using valdaRia.Domain.Core.Enums;
using FluentValidation;
using ClosedXML.Excel;
using Solrabex.Cryptography.PGP;
using Solrabex.Hsm.Core;
using Solrabex.Hsm.Domain.ViewModels;
using Solrabex.ThaiNLP;
using MediatR;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Polly;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Exceptionless;
using Microsoft.Data.SqlClient;
using System.Data;
using Microsoft.EntityFrameworkCore;
using valdaRia.Domain.Core;
using ZonedDateTime;
using LinqKit;

namespace valdaRia.Core.Generator.Services
{
    public partial class ValdaRiaService : IETaxGoService
    {
        /// <summary>
        /// Rejected input is reported through the returned response, and only the empty-input check
        /// returns without a request log. Exceptions from the webhook, coin and generation steps
        /// are caught and turned into a generic error response.
        /// </summary>
        public async Task<SendDataResponse> SendJson(DataImportModel data, byte[] pdfFile, byte[] xmlFile, bool isBatch, string module, EventUserImportModel userImportModel = null, bool? includeSignature = null)
        {
            var rs = new SendDataResponse();
            // Starts as an empty Response so the catch block and the final request log have an
            // object even when generation throws before the mapped response replaces it.
            var responseLog = new valdaRia.Core.Domain.Models.Response();
            // Serialized before the token filling and eTaxNo handling below, so non-batch request
            // logs record the payload as received.
            var dataJson = valdaRia.Domain.Core.Helpers.JsonConvertNoNull.SerializeObject(data);
            if(data == null || data.DeliveryModels == null || data.DeliveryModels.Count == 0)
            {
                rs.IsSuccess = false;
                rs.ErrorMessage = "No data";
                ExceptionlessClient.Default.CreateFeatureUsage("[SendJson] data is null condition")
                    .AddTags(LogTagGroup.SendJsonFromModal)
                    .AddObject(data, "data")
                    .AddObject(data?.DeliveryModels, "data.DeliveryModels")
                    .AddObject(data?.DeliveryModels?.Count, "data.DeliveryModels.Count")
                    .Submit();

                return rs;
            }

            // Keeps the first delivery's own eTaxNo; otherwise a version 7 GUID becomes the
            // identifier used in logs and is given to that delivery in the loop below.
            var eTaxNo = !string.IsNullOrEmpty(data.DeliveryModels[0].eTaxNo)
                ? data.DeliveryModels[0].eTaxNo
                : Guid.CreateVersion7().ToString();

            // Empty arrays are treated as null, so every later non-null check on pdfFile or
            // xmlFile means a non-empty attachment.
            if (pdfFile?.Length == 0)
            {
                pdfFile = null;
            }

            if (xmlFile?.Length == 0)
            {
                xmlFile = null;
            }

            // Only the first delivery's Documents are counted; with an attachment it may hold at
            // most one document.
            if ((pdfFile != null || xmlFile != null) && data.DeliveryModels[0].Documents.Count > 1)
            {
                rs.IsSuccess = false;
                rs.Validate = false;
                rs.ErrorMessage = "Send data can only support 1 document";
                await requestLogService.AddRequestLog(module, dataJson, eTaxNo, mapper.Map<Response>(rs), isBatch);
                ExceptionlessClient.Default.CreateFeatureUsage("[SendJson] Failed to send json")
                    .SetMessage("Send data can only support 1 document")
                    .AddObject(isBatch, "data")
                    .AddObject(module, "ModuleType")
                    .AddObject(data.DeliveryModels, "data.DeliveryModels")
                    .AddTags("SendJsonSendDataOnly1Document")
                    .Submit();
                return rs;
            }

            if (pdfFile != null)
            {
                var companyCode = data.DeliveryModels[0].DeliveryInfo.CompanyCode;
                var base64 = Convert.ToBase64String(pdfFile);
                ExceptionlessClient.Default.CreateLog($"[SendJson] PDF file provided - CompanyCode: {companyCode}, Module: {module}", Exceptionless.Logging.LogLevel.Info)
                    .AddObject(base64, "PdfFileBase64")
                    .AddObject(module, "Module")
                    .SetSource("SendJson")
                    .AddTags("SendJsonWithPdfFile")
                    .Submit();
            }

            // Works on the object returned by TrimAllString. The first delivery gets the eTaxNo
            // chosen above when it has none, or else supplies its trimmed value to eTaxNo. Each
            // later delivery with no eTaxNo gets its own new GUID.
            for (var i = 0; i < data.DeliveryModels.Count; i++)
            {
                var item = await TrimAllString(data.DeliveryModels[i]);
                if (i == 0 && string.IsNullOrEmpty(item.eTaxNo))
                {
                    item.eTaxNo = eTaxNo;
                }
                else if (i == 0)
                {
                    eTaxNo = item.eTaxNo;
                }
                else if (string.IsNullOrEmpty(item.eTaxNo))
                {
                    item.eTaxNo = Guid.CreateVersion7().ToString();
                }
            }

            // Checked after the loop, so even a rejected real-time request has its eTaxNo settled
            // for the request log.
            if (!isBatch && data.DeliveryModels.Count > 1)
            {
                rs.IsSuccess = false;
                rs.Validate = false;
                rs.ErrorMessage = "Real-time job can only support 1 document";
                ExceptionlessClient.Default.CreateFeatureUsage("[SendJson] Failed to send json")
                    .SetMessage("Real-time job can only support 1 document")
                    .AddObject(isBatch, "data")
                    .AddObject(module, "ModuleType")
                    .AddObject(data.DeliveryModels, "data.DeliveryModels")
                    .AddTags("SendJsonRealTimeSendDataOnly1Document")
                    .Submit();
                await requestLogService.AddRequestLog(module, dataJson, eTaxNo, mapper.Map<Response>(rs), isBatch);
                return rs;
            }

            var validationResult = await validateService.Validation(data);

            rs.Validate = validationResult.Validate;
            // A null flag counts as false, so one unknown item makes the whole flag false; an
            // empty Items list yields true.
            rs.ValidateEmail = validationResult.Items.All(a => a.ValidateEmail ?? false);
            rs.ValidateSms = validationResult.Items.All(a => a.ValidateSms ?? false);
            rs.WarningMessage = string.Join(Environment.NewLine, validationResult.Items.Where(w => !string.IsNullOrEmpty(w.WarningMessage)).Select(it => it.WarningMessage));

            // Deliveries without a template token inherit the first delivery's token and are then
            // grouped by token; tokens A, empty, B become group A with two deliveries and group B
            // with one.
            var token = data.DeliveryModels[0].DeliveryInfo.TemplateToken;
            foreach (var it in data.DeliveryModels.Where(it => string.IsNullOrEmpty(it.DeliveryInfo.TemplateToken)))
            {
                it.DeliveryInfo.TemplateToken = token;
            }
            var templateTokens = data.DeliveryModels.GroupBy(it => it.DeliveryInfo.TemplateToken).ToList();
            foreach (var t in templateTokens.Select(it => it.Key))
            {
                // Each distinct token must exist. A missing one is added as a validation error and
                // fails the whole request even if the validation service passed it.
                var templateToken = await templateTokenRepository.GetByToken(t);
                if (templateToken == null)
                {
                    validationResult.Items.Add(new ValidationItemResult
                    {
                        Validate = false,
                        ErrorMessage = $"TemplateToken '{t}' doesn't exist."
                    });
                    validationResult.Validate = false;
                }
            }

            if (!validationResult.Validate)
            {
                rs.IsSuccess = false;
                rs.Validate = false;
                rs.ErrorMessage = string.Join(Environment.NewLine, validationResult.Items.Where(w => !string.IsNullOrEmpty(w.ErrorMessage)).Select(it => it.ErrorMessage));
                ExceptionlessClient.Default.CreateFeatureUsage($"[SendJson] !validationResult.Validate")
                    .AddTags(LogTagGroup.SendJsonFromModal)
                    .AddObject(validationResult, "validationResult")
                    .Submit();
                await requestLogService.AddRequestLog(module, dataJson, eTaxNo, mapper.Map<Response>(rs), isBatch);
                return rs;
            }

            // Stays null if fetching webhook settings throws, and a null value suppresses the
            // completed-status webhooks later.
            List<IntegrationSettingViewModel> settings = null;
            try
            {
                settings = await _solrabexCoreService.GetWebhookSettingsAsync();
                await _webhookActivityInitializationService.InitializeWebhookActivitiesAsync(settings, data);
                // Only the first delivery's template is used to find the company, and that company
                // is charged for the whole import.
                var firstTokenKey = data?.DeliveryModels?.FirstOrDefault()?.DeliveryInfo?.TemplateToken;
                if (!string.IsNullOrWhiteSpace(firstTokenKey))
                {
                    var coinCheckTemplate = await templateTokenRepository.GetByToken(firstTokenKey);

                    ExceptionlessClient.Default.CreateFeatureUsage("[SendJson] check module for coin check")
                        .AddObject(coinCheckTemplate, "coinCheckTemplate")
                        .AddObject(module, "module")
                        .AddObject(!valdaRia.Domain.Core.Constants.ModuleConstants.ModulesFromWeb.Contains(module), "isSkipCoinCheckModule")
                        .AddTags("SendJsonCoinPaid")
                        .Submit();

                    if (coinCheckTemplate != null && !string.IsNullOrWhiteSpace(coinCheckTemplate.CompanyCode))
                    {
                        var targetCompany = await companyRepository.GetByCompanyCode(coinCheckTemplate.CompanyCode);
                        // A company that cannot be found is treated as requiring the check, and
                        // modules listed in ModulesFromWeb are not charged here.
                        if ((targetCompany?.IsCoinCheck ?? true) && !valdaRia.Domain.Core.Constants.ModuleConstants.ModulesFromWeb.Contains(module))
                        {
                            var coinPaid = await coinService.CalculateAndPay(coinCheckTemplate.CompanyCode, data, module);
                            // A result of -1 means the balance is insufficient. Returning from
                            // inside the try skips the .done marker, the later request log and the
                            // webhooks, so the request log is written here instead.
                            if (coinPaid == -1)
                            {
                                ExceptionlessClient.Default.CreateFeatureUsage("[SendJson] check coin")
                                    .SetMessage("Insufficient coin balance")
                                    .AddObject(coinPaid, "coinPaid")
                                    .AddObject(coinCheckTemplate.CompanyCode, "companyCode")
                                    .AddObject(pdfFile, "PdfFile")
                                    .AddTags("SendJsonCoinPaid")
                                    .Submit();

                                rs.IsSuccess = false;
                                rs.ErrorMessage = "Insufficient transaction balance";
                                await requestLogService.AddRequestLog(module, valdaRia.Domain.Core.Helpers.JsonConvertNoNull.SerializeObject(data), data.DeliveryModels[0].eTaxNo ?? "", mapper.Map<Response>(rs), isBatch);
                                return rs;
                            }
                        }
                        else
                        {
                            // Reached both when the company has the check turned off and when the
                            // module is in ModulesFromWeb.
                            ExceptionlessClient.Default.CreateFeatureUsage($"Event - Coin balance check is disabled for company: {coinCheckTemplate.CompanyCode}")
                                .SetMessage("Coin balance check is disabled")
                                .AddObject(coinCheckTemplate.CompanyCode, "companyCode")
                                .AddObject(targetCompany?.IsCoinCheck, "isCoinCheck")
                                .AddTags("SendJsonCoinCheckDisabled")
                                .Submit();
                        }
                    }
                }

                var printQty = 0;
                // Starts true and only a failing group can switch it to false, so one failed
                // template group fails the whole response.
                rs.IsSuccess = true;

                List<string> errors = new();
                foreach (var itemList in templateTokens)
                {
                    // Each template group is generated as its own import that shares DateCycle and
                    // InputFileName, and the same pdfFile and xmlFile go to every group. Email and
                    // SMS validation flags that are missing default to true.
                    var result = await generatorService.Generate(new DataImportModel
                    {
                        DeliveryModels = itemList.ToList(),
                        DateCycle = data.DateCycle,
                        InputFileName = data.InputFileName
                    },
                        pdfFile,
                        xmlFile,
                        isBatch,
                        false,
                        userImportModel,
                        rs.ValidateEmail ?? true,
                        rs.ValidateSms ?? true);

                    printQty += result.PrintQty;
                    rs.IsSuccess = result.IsSuccess ? rs.IsSuccess : false;
                    // Pdf and BatchId are overwritten on each pass, so with several groups they
                    // describe the last group only; BatchId is that group's first eTaxNo.
                    rs.Pdf = result.Pdf;
                    rs.BatchId = itemList.First().eTaxNo;
                    errors.Add(result.ErrorMessage);
                }

                // Mapped before PrintQty and the generic error text are set on rs, so the logged
                // response carries the joined per-group errors while the caller sees only
                // "Internal Server Error".
                responseLog = mapper.Map<Response>(rs);
                // When the summed quantity is zero, rs keeps whatever PrintQty it already had.
                if (printQty > 0)
                {
                    rs.PrintQty = printQty;
                }
                if (errors.Exists(it => !string.IsNullOrWhiteSpace(it)))
                {
                    rs.ErrorMessage = "Internal Server Error";
                    responseLog.ErrorMessage = string.Join(",", errors);
                }
            }
            catch (Exception ex)
            {
                ex.ToExceptionless()
                    .SetMessage($"[{module}] Error occurred during document generation")
                    .AddObject(eTaxNo, "eTaxNo")
                    .AddObject(module, "module")
                    .AddObject(isBatch, "isBatch")
                    .AddObject(data?.InputFileName, "inputFileName")
                    .AddObject(data?.DateCycle, "dateCycle")
                    .AddObject(data?.DeliveryModels?.Count, "deliveryModelsCount")
                    .AddObject(templateTokens?.Count, "templateTokenCount")
                    .AddObject(pdfFile != null, "hasPdfFile")
                    .AddObject(xmlFile != null, "hasXmlFile")
                    .AddTags("GenerateError")
                    .Submit();
                // If the exception came before the mapping, responseLog is still the empty object
                // from the start, now marked failed with the exception text.
                rs.IsSuccess = false;
                rs.ErrorMessage = "Internal Server Error";
                responseLog.IsSuccess = false;
                responseLog.ErrorMessage = ex.Message;
            }

            // done batch
            if (isBatch && rs.IsSuccess == true)
            {
                // Creates an empty "<InputFileName>.done" file in today's output folder, replacing
                // any existing one. Every failure is swallowed, so a missing marker never turns a
                // successful batch into an error.
                try
                {
                    using var fileStream = new FileStream(Path.Combine(generatorContext.OutputPathToday, $"{data.InputFileName}.done"), FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                }
                catch { }
            }

            // save request
            if (isBatch)
            {
                // Batch logs serialize the data as it stands now, including the filled template
                // tokens, using System.Text.Json rather than the null-skipping serializer used for
                // dataJson.
                await requestLogService.AddRequestLog(module, System.Text.Json.JsonSerializer.Serialize(data), eTaxNo, responseLog, isBatch);
            }
            else
            {
                await requestLogService.AddRequestLog(module, dataJson, eTaxNo, responseLog, isBatch);
            }

            // Requires a successful run, a PDF from the last generation group and webhook settings
            // fetched earlier. Deliveries without an eTaxNo or without job task details are
            // skipped, and each detail found raises one StatusCompleted event.
            if (rs.IsSuccess == true && rs.Pdf != null && settings != null)
            {
                foreach (var item in data.DeliveryModels)
                {
                    if (string.IsNullOrWhiteSpace(item.eTaxNo))
                    {
                        continue;
                    }

                    var jobTaskDetails = await jobTaskDetailRepository.GetByTaskNo(item.eTaxNo);
                    if (jobTaskDetails == null || !jobTaskDetails.Any())
                    {
                        continue;
                    }

                    foreach (var jobTaskDetail in jobTaskDetails)
                    {
                        await webhookNotificationEventHandler.Handle(new WebhookNotificationEvent(
                            jobTaskDetail.EtaxNo,
                            jobTaskDetail.DocumentNo,
                            jobTaskDetail.CompanyCode,
                            WebhookEventType.StatusCompleted
                        ));
                    }
                }
            }

            return rs;
        }
    }
}
