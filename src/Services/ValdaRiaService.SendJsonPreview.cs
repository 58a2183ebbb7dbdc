/*
 * Builds a PDF preview for exactly one delivery from imported data. It rejects empty or
 * multi-delivery input, then looks up the company profile, the product and the template token, and
 * writes the token onto the delivery info before validating. When the profile has a PDF template
 * setting whose TemplateId is neither null nor 1, it loads active template content for the
 * document's language and renders with the PDFME generator if raw content exists. Every other path
 * falls back to the default preview generator. Exceptions thrown during rendering are reported to
 * Exceptionless and returned as a failed response.
 */
using MediatR;
using Microsoft.IdentityModel.Tokens;
using System.Security.AccessControl;
using System.Net.Http.Json;
using System.Xml.Serialization;
using Newtonsoft.Json;
using valdaRia.Core.Generator.ViewModels;
using System.Text.Json;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Domain.Interfaces;
using FluentValidation;
using valdaRia.Domain.Core.Models;
using Solrabex.ThaiNLP;
using valdaRia.Core.Domain.Constants;
using valdaRia.Core.Storage;
using Microsoft.Extensions.Configuration;
using Solrabex.Cryptography.PGP;
using Microsoft.Extensions.Logging;
using Exceptionless;

namespace valdaRia.Core.Generator.Services
{
    public partial class ValdaRiaService : IETaxGoService
    {
        /// <summary>
        /// Exceptions from the lookups and validation before the try block are not caught here and
        /// reach the caller. Only rendering errors are turned into a failed response.
        /// </summary>
        public async Task<SendDataResponse> SendJsonPreview(Domain.ViewModels.DataImportModel data)
        {
            var output = new SendDataResponse();

            // A null request, a null delivery list and an empty list all produce the same "No
            // data" failure.
            if (data is null || data.DeliveryModels == null || data.DeliveryModels.Count == 0)
            {
                output.IsSuccess = false;
                output.ErrorMessage = "No data";

                return output;
            }

            // The limit applies to the number of delivery models, not to the documents inside the
            // single model.
            if (data.DeliveryModels.Count > 1)
            {
                output.IsSuccess = false;
                output.ErrorMessage = "PDF preview only support 1 document";
                return output;
            }

            // Indexing [0] is safe here because the count is exactly one. DeliveryInfo itself is
            // not null-checked.
            var companyProfileCode = data.DeliveryModels[0].DeliveryInfo.CompanyCode;
            // Strips the prefix from the first document's name, so "document_type_X" becomes "X".
            // Any missing link in the chain yields an empty string.
            var documentCode = data.DeliveryModels[0]?.Documents?.FirstOrDefault()?.Header?.ExchangedDocument?.Name?.Replace("document_type_", "") ?? "";
            // A null profile is allowed and later sends rendering down the default preview path.
            var companyProfile = (await this.companyProfileRepository.GetByCompanyCode(companyProfileCode))?.FirstOrDefault();

            // The product is resolved from both the signed-in system user's company code and the
            // profile code from the payload.
            var product = await productRepository.GetProductByCompanyProfileCode(systemUser.CompanyCode, companyProfileCode);
            if (product is null)
            {
                output.IsSuccess = false;
                output.ErrorMessage = $"Product not found. Failed to fetch product of company profile {companyProfileCode}";
                return output;
            }

            var templateToken = await templateTokenRepository.GetByProductCode(product.ProductCode);
            if (templateToken is null)
            {
                output.IsSuccess = false;
                output.ErrorMessage = $"Template token not found. Failed to fetch token of product {product.ProductCode}";

                return output;
            }
            // This changes the caller's object before validation, so the validator and both
            // generators see the token.
            data.DeliveryModels[0].DeliveryInfo.TemplateToken = templateToken.Token;

            // Validation runs only after the token is set, because the token is part of the data
            // it checks.
            var validateResult = await validateService.Validation(data);

            if (!validateResult.Validate)
            {
                output.IsSuccess = false;
                output.Validate = false;
                // Only non-empty messages are kept, one per line. Validate=false lets callers tell
                // a validation failure apart from other errors.
                output.ErrorMessage = string.Join(Environment.NewLine, validateResult.Items.Where(w => !string.IsNullOrEmpty(w.ErrorMessage)).Select(it => it.ErrorMessage));

                return output;
            }
            // The token is set before rendering, so it is returned even if rendering later fails.
            output.TemplateToken = templateToken.Token;

            // PDFME
            try
            {
                // Every branch below assigns this before it is read.
                GenerateResult generateResult;
                if (companyProfile != null)
                {
                    // Queried by the profile id as a string and the derived document code, which
                    // may be empty.
                    var templateSetting = await pdfTemplateSettingRepository.GetByCompanyProfileIdAndDocumentCodeAsync(companyProfile.CompanyProfileId.ToString(), documentCode);

                    // Debug logging - check what we queried and what we found
                    Exceptionless.ExceptionlessClient.Default.CreateException(new Exception("PdfTemplateSetting Debug Log"))
                        .AddTags("valdaRiaService", "SendJsonPreview", "PdfTemplateSetting", "Debug")
                        .SetProperty("CompanyProfileId", companyProfile.CompanyProfileId.ToString())
                        .SetProperty("CompanyProfileCompanyCode", companyProfile.CompanyCode)
                        .SetProperty("DocumentCode", documentCode)
                        .SetProperty("TemplateSettingId", templateSetting?.PdfTemplateSettingId)
                        .SetProperty("TemplateSettingTemplateId", templateSetting?.TemplateId)
                        .SetProperty("TemplateSettingCompanyCode", templateSetting?.CompanyCode)
                        .SetProperty("TemplateSettingCompanyProfileId", templateSetting?.CompanyProfileId)
                        .SetProperty("TemplateSettingDocumentCode", templateSetting?.DocumentCode)
                        .SetProperty("TemplateSettingDateCreated", templateSetting?.DateCreated)
                        .SetProperty("CompanyCodeMismatch", companyProfile.CompanyCode != templateSetting?.CompanyCode)
                        .Submit();

                    // A TemplateId of 1 is treated the same as having no setting and uses the
                    // default preview.
                    if (templateSetting?.TemplateId is not null and not 1)
                    {
                        // Check LanguageCode from Header.ExchangedDocument
                        var languageCode = data.DeliveryModels[0]?.Documents?[0]?.Header?.ExchangedDocument?.LanguageCode;
                        var shortLanguageCode = ConvertLanguageCode(languageCode);

                        // The query uses the setting's company code, not the profile's, together
                        // with the shortened language code.
                        var templateContent = await pdfTemplateRepository.GetActiveTemplateContentByTemplateIdAndLanguageAsync(
                            templateSetting.TemplateId,
                            shortLanguageCode,
                            templateSetting.CompanyCode);

                        // Debug logging for template content retrieval
                        var pdfTemplate = templateContent is not null
                            ? await pdfTemplateRepository.GetByIdAsync(templateContent.PdfTemplateId)
                            : null;

                        // Submitted as an exception event for diagnostics only. The extra
                        // pdfTemplate lookup above exists solely to fill these properties.
                        Exceptionless.ExceptionlessClient.Default.CreateException(new Exception("PdfTemplateContent Debug Log"))
                            .AddTags("valdaRiaService", "SendJsonPreview", "PdfTemplateContent", "Debug")
                            .SetProperty("CompanyProfileId", companyProfile.CompanyProfileId.ToString())
                            .SetProperty("CompanyProfileCompanyCode", companyProfile.CompanyCode)
                            .SetProperty("RequestedTemplateId", templateSetting.TemplateId)
                            .SetProperty("RequestedLanguageCode", shortLanguageCode)
                            .SetProperty("RequestedCompanyCode", templateSetting.CompanyCode)
                            .SetProperty("TemplateContentId", templateContent?.PdfTemplateContentId)
                            .SetProperty("TemplateContentPdfTemplateId", templateContent?.PdfTemplateId)
                            .SetProperty("TemplateContentDisplayTemplateId", templateContent?.DisplayTemplateId)
                            .SetProperty("TemplateContentLanguageCode", templateContent?.LanguageCode)
                            .SetProperty("TemplateContentIsActive", templateContent?.IsActive)
                            .SetProperty("TemplateContentVersion", templateContent?.Version)
                            .SetProperty("PdfTemplateId", pdfTemplate?.PdfTemplateId)
                            .SetProperty("PdfTemplateCompanyCode", pdfTemplate?.CompanyCode)
                            .SetProperty("PdfTemplateName", pdfTemplate?.TemplateName)
                            .SetProperty("PdfTemplateIsActive", pdfTemplate?.IsActive)
                            .SetProperty("HasRawContent", templateContent?.RawContent != null)
                            .SetProperty("TemplateContentIsNull", templateContent == null)
                            .SetProperty("PdfTemplateIsNull", pdfTemplate == null)
                            .Submit();

                        // A content row without raw content still falls back to the default
                        // generator instead of failing.
                        if (templateContent?.RawContent is not null)
                        {
                            generateResult = await generatorService.GeneratePdfmePreview(data, templateContent.RawContent);
                        }
                        else
                        {
                            generateResult = await generatorService.GeneratePreview(data);
                        }
                    }
                    else
                    {
                        generateResult = await generatorService.GeneratePreview(data);
                    }
                }
                else
                {
                    generateResult = await generatorService.GeneratePreview(data);
                }

                // Success depends only on a PDF being present, and Validate depends only on the
                // error text. A result with both a PDF and an error message therefore reports
                // success with Validate=false.
                output.IsSuccess = generateResult.Pdf is not null;
                output.Validate = string.IsNullOrWhiteSpace(generateResult.ErrorMessage);
                output.Pdf = generateResult.Pdf;
                output.ErrorMessage = generateResult.ErrorMessage;
            }
            catch (Exception ex)
            {
                // The whole request is attached to the error report, so the report contains the
                // submitted document data.
                ex.ToExceptionless().AddObject(data, "data").Submit();

                output.IsSuccess = false;
                output.ErrorMessage = ex.Message;
            }

            // Every path after the validation checks returns through this single exit.
            return output;
        }
    }
}
