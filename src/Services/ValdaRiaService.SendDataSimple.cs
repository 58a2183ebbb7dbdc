/*
 * Sends one imported document through each of its delivery channels and records a job for each
 * channel. SendDataSimpleAsync first checks the seller and buyer verification and loads the
 * company's integration settings. It then splits the work into groups keyed by delivery code and
 * process: from the delivery list in batch mode, or as one group built from the document itself.
 * For each group it picks a PDF template id through IsMultiTemplate and GetTemplateIdFromToken,
 * generates PDF/XML when either caller file is missing, and sends through SendBatchAsync or
 * SendBulkAsync. It then saves the job, job task, detail history and detail for that group. A
 * failing step publishes an error message and returns a failed SendDataResponse at once, and the
 * single success event is published only after every group has been handled.
 */
using valdaRia.Core.Domain.Utils;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Helpers;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Core.Storage;
using valdaRia.Domain.Core;
using valdaRia.Domain.Core.Models;
using Etg.HashingGenerator.Utils;
using Etg.Pdf.Protect;
using Etg.Provider.eJobNext.Helpers;
using Etg.Provider.eJobNext.ViewModel;
using Etg.SendbyPlatform.Utils;
using Etg.TransferOutData.SendByApi.Helpers;
using Etg.TransferOutData.SendByApi.ViewModel;
using EtgBarcodeGenerator;
using FluentValidation;
using Gofive.Hsm.Core;
using Gofive.Hsm.Domain;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Services
{
    public partial class ValdaRiaService : IETaxGoService
    {
        /// <summary>
        /// Failures come back as a SendDataResponse with Success = false instead of as a thrown
        /// exception, carrying the code and message last set on response; only the success result
        /// fills RefDocNo.
        /// </summary>
        private async Task<SendDataResponse> SendDataSimpleAsync(
            DataImportModel data,
            byte[]? pdfFile,
            byte[]? xmlFile,
            string module,
            bool isBatch,
            JobTaskDetailHistory.EventUserImportModel userImportModel)
        {
            // Collects the resource code and message chosen by AddResponseMessage, which are then
            // copied into whichever SendDataResponse is returned.
            var response = new Domain.Models.Response();
            // Every occurrence of "Generate" is removed, so module "GenerateInvoice" gives the
            // title "Invoice", used for every published error and success event.
            var title = module.Replace("Generate", "");

            // When both verifications fail, the two texts are appended with no separator between
            // them.
            string validationMessage = "";

            try
            {
                // 1. VALIDATION
                var validationResult = await ValidateDataAsync(data);

                if (!validationResult.CompanyInfo.IsCompanyVerify)
                    validationMessage += "ผู้จำหน่ายไม่ตรงกับที่สร้างเอกสาร";

                if (!validationResult.CustomerInfo.IsCustomerVerify)
                    validationMessage += "ผู้ซื้อไม่ตรงกับที่สร้างเอกสาร";

                // Any text at all here stops the send before settings are read or anything is
                // saved.
                if (!string.IsNullOrEmpty(validationMessage))
                {
                    AddResponseMessage(response, module, "validation-error");
                    await PublishErrorMessageAsync(new ErrorMessageModel
                    {
                        Title = title,
                        Message = "ระบบไม่สามารถส่งข้อมูลได้ เนื่องจาก " + validationMessage,
                        AdditionalInfo = data?.RefGroupCode ?? ""
                    });

                    return new SendDataResponse
                    {
                        Success = false,
                        ResponseCode = response.ResourceMessage.Code,
                        ResponseMessage = response.ResourceMessage.Message,
                        DataHash = "",
                         RefDocNo = "",
                    };
                }

                // 2. GET INTEGRATION SETTING
                var compCode = data?.Company?.Code ?? "";
                // Only the document's own company code is queried, and an empty code is still sent
                // as a one-item list; the result is reused for every group below.
                var integrationSettings = await _integrationSettingService
                    .GetByListCompanyCodeAsync(new List<string> { compCode });

                // With no settings at all the call ends here; the match for a specific delivery id
                // is checked later, and only when files must be generated.
                if (integrationSettings.IsNullOrEmpty())
                {
                    AddResponseMessage(response, module, "setting-notfound");
                    await PublishErrorMessageAsync(new ErrorMessageModel
                    {
                        Title = title,
                        Message = $"ไม่พบการตั้งค่าการเชื่อมต่อของ {data?.Company?.Code} - {data?.Company?.NameTH}",
                        AdditionalInfo = data?.RefGroupCode ?? ""
                    });

                    return new SendDataResponse
                    {
                        Success = false,
                        ResponseCode = response.ResourceMessage.Code,
                        ResponseMessage = response.ResourceMessage.Message,
                        DataHash = "",
                        RefDocNo = "",
                    };
                }

                // 3. GROUP BY DELIVERY METHOD (Batch) หรือ Single
                var deliveryData = GetDeliveryModelData(data);
                // In batch mode, deliveries (2,1), (2,1) and (3,1) give two groups keyed "2|1" and
                // "3|1", so a repeated pair is sent and saved once. In single mode the key comes
                // from data itself, and the group's one DeliveryModel carries only those two
                // codes.
                var batches = isBatch
                    ? deliveryData.GroupBy(x => $"{x.DeliveryCode}|{x.Process}").ToList()
                    : new List<IGrouping<string, DeliveryModel>>
                      {
                          new Grouping<string, DeliveryModel>(
                              $"{data.DeliveryCode}|{data.Process}",
                              new[] { new DeliveryModel{
                                  DeliveryCode = data.DeliveryCode,
                                  Process = data.Process,
                              } })
                      };

                // 4. PROCESS EACH BATCH
                var (suppliedPdfFile, suppliedXmlFile) = (pdfFile, xmlFile);
                foreach (var batch in batches)
                {
                    // Each group starts from the caller's files, not from another group's output.
                    (pdfFile, xmlFile) = (suppliedPdfFile, suppliedXmlFile);
                    // The key is parsed back into numbers. A part that is not a number, such as
                    // the empty part in "|1" when DeliveryCode is null, makes Convert.ToInt32
                    // throw, and control goes to the catch block below.
                    var deliveryCode = Convert.ToInt32(batch.Key.Split('|')[0]);
                    var process = Convert.ToInt32(batch.Key.Split('|')[1]);
                    // The group's delivery code, process, template id and generated document data
                    // are written to cloneData. This leaves data with the caller's values for
                    // later groups, the final RefDocNo and the success event.
                    var cloneData = CloneDataImportModel(data);

                    cloneData.DeliveryCode = deliveryCode;
                    cloneData.Process = process;

                    // The token is fetched again for every group, not once per call.
                    var templateToken = await _pdfSettingService.GetTemplateTokenAsync();
                    

                    // SINGLE + SMS: ไม่ต้องมี Template ก่อน → สร้าง PDF จาก Template → ควบคุม TemplateId ตัวเดียว
                    bool isMultiTemplate = IsMultiTemplate(templateToken);
                    // Example: on a single send with delivery code SMS, a token with Email and
                    // Normal ids but no Sms id gives true. With all three ids set it gives false,
                    // and GetTemplateIdFromToken then returns the Sms id.
                    bool isSimpleSms = !isBatch && !isMultiTemplate
                        && deliveryCode == (int)SendingMethodProperty.SMS;

                    int? templateId;
                    if (isSimpleSms)
                    {
                        // SMS on a single send without a full template set skips the token lookup
                        // and takes the Email template id, falling back to Normal; it is not
                        // written to cloneData.TemplateId, only to the job model later.
                        templateId = templateToken?.Email?.Id ?? templateToken?.Normal?.Id;
                    }
                    else
                    {
                        // The id is chosen by delivery code only when all three templates are set;
                        // otherwise it comes from Email or Normal.
                        templateId = await GetTemplateIdFromToken(templateToken, deliveryCode);

                        // A missing id ends the whole call, even when earlier groups have already
                        // been sent and saved.
                        if (!templateId.HasValue)
                        {
                            AddResponseMessage(response, module, "template-validation-error");
                            // One phrase is appended for each of the Email, Normal and Sms ids
                            // that is not greater than zero, so the message names every missing
                            // template.
                            await PublishErrorMessageAsync(new ErrorMessageModel
                            {
                                Title = title,
                                Message = "ระบบยังไม่ได้ตั้งค่า Template PDF " +
                                          (templateToken?.Email?.Id.GetValueOrDefault() > 0 ? "" : "สำหรับแจ้งเตือนอีเมล ") +
                                          (templateToken?.Normal?.Id.GetValueOrDefault() > 0 ? "" : "สำหรับแบบปกติ ") +
                                          (templateToken?.Sms?.Id.GetValueOrDefault() > 0 ? "" : "สำหรับแจ้งเตือน SMU "),
                                AdditionalInfo = data?.RefGroupCode ?? ""
                            });

                            return new SendDataResponse
                            {
                                Success = false,
                                ResponseCode = response.ResourceMessage.Code,
                                ResponseMessage = response.ResourceMessage.Message,
                                DataHash = "",
                                RefDocNo = "",
                            };
                        }

                        // Set only on this path; on the simple SMS path the id reaches only the
                        // job model.
                        cloneData.TemplateId = templateId;
                    }
                    
                    // Settings are matched on delivery id, with a null DeliveryCode matched as 0.
                    var setting = integrationSettings.FirstOrDefault(a => a.DeliveryId == (cloneData.DeliveryCode ?? 0));

                    // Generation runs when either file is missing. When both are supplied, setting
                    // is not checked here and may reach the send calls as null.
                    if (pdfFile == null || xmlFile == null)
                    {
                        if (setting == null)
                        {
                            AddResponseMessage(response, module, "setting-notfound");
                            await PublishErrorMessageAsync(new ErrorMessageModel
                            {
                                Title = title,
                                Message = $"ไม่พบการตั้งค่าการเชื่อมต่อของ {data?.Company?.Code} - {data?.Company?.NameTH}",
                                AdditionalInfo = data?.RefGroupCode ?? ""
                            });

                            return new SendDataResponse
                            {
                                Success = false,
                                ResponseCode = response.ResourceMessage.Code,
                                ResponseMessage = response.ResourceMessage.Message,
                                DataHash = "",
                                RefDocNo = "",
                            };
                        }

                        // 5.1 GENERATE PDF/XML
                        var generating = await _generateService.HandlerAsync(new GenerateRequest
                        {
                            Data = cloneData,
                            SendNow = false,
                            GenerateBy = module,
                            GetPdf = isSimpleSms || (deliveryCode == (int)SendingMethodProperty.Mail &&
                                                     new List<int> {
                                                         (int)SendingMethodProperty.EDXC,
                                                         (int)SendingMethodProperty.Email,
                                                         (int)SendingMethodProperty.HybridMail }.Contains(cloneData.Process ?? 0)),
                            GetXml = isSimpleSms || deliveryCode != (int)SendingMethodProperty.Mail &&
                                     new List<int> {
                                          (int)SendingMethodProperty.EDXC,
                                          (int)SendingMethodProperty.Email,
                                          (int)SendingMethodProperty.SMS,
                                          (int)SendingMethodProperty.LINE }.Contains(cloneData.Process ?? 0),
                            PdfFile = pdfFile,
                            XmlFile = xmlFile,
                        });

                        // In the request above, GetPdf asks for a PDF for a simple SMS, or for
                        // Mail delivery with process EDXC, Email or HybridMail. GetXml, where &&
                        // binds before ||, asks for XML for a simple SMS, or for a non-Mail
                        // delivery with process EDXC, Email, SMS or LINE. For example, delivery
                        // Email with process SMS requests XML only. On failure the generator's
                        // ValidateMessages are joined with commas.
                        if (generating.Success == false)
                        {
                            AddResponseMessage(response, module, "generate-error");
                            await PublishErrorMessageAsync(new ErrorMessageModel
                            {
                                Title = title,
                                Message = string.Join(",", generating.ValidateMessages),
                                AdditionalInfo = data?.RefGroupCode ?? ""
                            });

                            return new SendDataResponse
                            {
                                Success = false,
                                ResponseCode = response.ResourceMessage.Code,
                                ResponseMessage = response.ResourceMessage.Message,
                                DataHash = "",
                                RefDocNo = "",
                            };
                        }

                        // Both files are replaced by the generator's output, so a caller-supplied
                        // file is overwritten too, for this group only.
                        pdfFile = generating.PdfFile;
                        xmlFile = generating.XmlFile;
                    
                        // DocumentData is replaced only when generation ran; otherwise cloneData
                        // keeps what was cloned from data.
                        cloneData.DocumentData = generating.DocumentData;
                    }

                    // The batch path never changes this, so a batch job task is always saved as
                    // not yet sent.
                    var isFileTransfer = true;
                    if (isBatch)
                    {
                        // 5.2 SEND BATCH
                        var sendResponse = await SendBatchAsync(
                            cloneData, pdfFile, xmlFile, setting, module, false, false);

                        // The as-cast yields null for any other result type, which counts as a
                        // failure just like Success being false.
                        var sendResult = sendResponse.Result as SendDataResult;
                        if (sendResult?.Success != true)
                        {
                            AddResponseMessage(response, module, "send-error");
                            await PublishErrorMessageAsync(new ErrorMessageModel
                            {
                                Title = title,
                                Message = sendResult?.Message ?? "",
                                AdditionalInfo = data?.RefGroupCode ?? ""
                            });

                            return new SendDataResponse
                            {
                                Success = false,
                                ResponseCode = response.ResourceMessage.Code,
                                ResponseMessage = response.ResourceMessage.Message,
                                DataHash = "",
                                RefDocNo = "",
                            };
                        }
                    }
                    else
                    {
                        // 5.2' SEND SIMPLE via Bulk API (+ ส่ง SMS แยก ถ้ามี)
                        var bulkResponse = await SendBulkAsync(
                            cloneData, pdfFile, xmlFile, setting, isSimpleSms);
                        // Only the bulk path reports whether delivery went by file transfer.
                        isFileTransfer = bulkResponse.SendingByFileTransfer;
                    }

                    // 5.3 SAVE JOB
                    var model = _mapper.Map<JobViewModel>(cloneData);
                    // Each group gets its own job id. TemplateId comes from the local variable, so
                    // the simple SMS id is recorded here too.
                    model.JobId = Guid.NewGuid();
                    model.TemplateId = templateId;
                    model.IsTransfer = false;
                    model.Type = JobType.Send;

                    await _jobService.InsertAsync(model);

                    // 5.4 SAVE JOB TASK
                    var jobTask = MapJobTaskForBatch(model, cloneData, pdfFile, xmlFile);
                    // For file transfer the sent and receipt times are cleared and IsSent is
                    // false; otherwise IsSent is true and the times from MapJobTaskForBatch are
                    // kept.
                    if (isFileTransfer)
                    {
                        jobTask.SentAt = null;
                        jobTask.ReceiptAt = null;
                    }
                    jobTask.IsSent = !isFileTransfer;

                    // The task is built from the already inserted job model, so the job row is
                    // written before its task.
                    await _jobTaskService.InsertAsync(jobTask);

                    // 5.5 SAVE JOB TASK DETAIL HISTORY (สำหรับ Batch)
                    await SaveJobTaskDetailHistoryForBatch(jobTask, pdfFile, xmlFile, userImportModel, data.ReferenceId);

                    // 5.6 SAVE JOB TASK DETAIL (สำหรับ Batch)
                    await SaveJobTaskDetailForBatch(jobTask, pdfFile, xmlFile);
                }

                // 6. PUBLISH SUCCESS EVENT
                AddResponseMessage(response, module, "send-success");

                // Reached only after every group has succeeded; the event is published once, with
                // the original data rather than any clone.
                await PublishSuccessEventAsync(data, module, title, "ส่งเอกสารสำเร็จ");

                // RefDocNo joins DType and DocNo directly, e.g. "INV" and "001" give "INV001";
                // DataHash stays empty.
                return new SendDataResponse
                {
                    Success = true,
                    ResponseCode = response.ResourceMessage.Code,
                    ResponseMessage = response.ResourceMessage.Message,
                    DataHash = "",
                    RefDocNo = data.DType + data.DocNo,
                };
            }
            catch (Exception ex)
            {
                // Publishing the error is tried up to three times, with 500 ms between tries. A
                // failure on the third try also waits 500 ms, then the loop ends and that failure
                // is dropped.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        await PublishErrorMessageAsync(new ErrorMessageModel
                        {
                            Title = title,
                            Message = ex.ToString(),
                            AdditionalInfo = data?.RefGroupCode ?? ""
                        });
                        break;
                    }
                    catch
                    {
                        await Task.Delay(500);
                    }
                }

                // The code and message are whatever AddResponseMessage set last before the
                // exception. For example, if publishing the success event throws, the send-success
                // code is returned with Success = false.
                return new SendDataResponse
                {
                    Success = false,
                    ResponseCode = response.ResourceMessage.Code,
                    ResponseMessage = response.ResourceMessage.Message,
                    DataHash = "",
                     RefDocNo = "",
                };
            }
        }

        // ===== HELPER METHODS =====

        /// <summary>
        /// เช็คว่า module เป็น MULTI_TEMPLATE (มี Template ทั้ง Email, Normal, SMS) หรือไม่
        /// </summary>
        private bool IsMultiTemplate(TemplateToken? templateToken)
        {
            // A null token, or any of the three ids missing or not above zero, gives false; all
            // three must be greater than zero.
            return (templateToken?.Email?.Id.GetValueOrDefault() ?? 0) > 0
                && (templateToken?.Normal?.Id.GetValueOrDefault() ?? 0) > 0
                && (templateToken?.Sms?.Id.GetValueOrDefault() ?? 0) > 0;
        }

        /// <summary>
        /// ดึง TemplateId จาก Token ตาม DeliveryType และ Mode (Normal/Email/Sms)
        /// </summary>
        private Task<int?> GetTemplateIdFromToken(TemplateToken? templateToken, int? deliveryCode)
        {
            // The caller treats this null as a missing template and stops the send.
            if (templateToken == null)
                return Task.FromResult<int?>(null);

            int? templateId;

            if (IsMultiTemplate(templateToken))
            {
                // With all three templates set, Mail uses Normal, Email uses Email and SMS uses
                // Sms; any other delivery code yields null, which the caller reports as a missing
                // template and stops the whole send.
                templateId = deliveryCode switch
                {
                    (int)SendingMethodProperty.Mail => templateToken?.Normal?.Id ?? 0,
                    (int)SendingMethodProperty.Email => templateToken?.Email?.Id ?? 0,
                    (int)SendingMethodProperty.SMS => templateToken?.Sms?.Id ?? 0,
                    _ => null
                };
            }
            else
            {
                // Without all three templates, the delivery code is ignored and Email wins over
                // Normal. A present Email id of 0 is returned as it is, without falling back, and
                // passes the caller's HasValue check.
                templateId = templateToken?.Email?.Id ?? templateToken?.Normal?.Id;
            }

            // Nothing here awaits; the chosen id is returned as an already completed task.
            return Task.FromResult(templateId);
        }
    }
}
