/*
 * Checks imported delivery batches and manual job-task requests, gathering error and warning text
 * field by field instead of stopping at the first failure. The batch entry point makes three bulk
 * queries: the non-empty template tokens, the products those templates point to, and the companies
 * that own those products. It then walks the deliveries in order, loads company profiles per tax
 * ID and the running-number setting per product, and calls the per-delivery check. That check
 * looks up duplicate or revisable document numbers in the job-task repository, then moves into
 * contacts, template token, header parties, taxes, totals and detail lines, with required fields
 * chosen by the document type code. The fields enabledFeatures and companyProfiles are set by the
 * batch loop for the current delivery and read when empty seller address fields are filled in
 * place from a matching profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Helpers;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.ViewModels;
using LinqKit;
using Exceptionless;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace valdaRia.Core.Generator.Services;

public class ValidationService : IValidationService
{
    /// <summary>
    /// Format for batch-level token failures: {0} is the delivery's position in DeliveryModels and
    /// {1} is a reason code set by the batch loop. The code is 0 when the token is missing or
    /// matches no template, 1 when no product matches the template, and 2 when the product's
    /// company is not found. The trailing \r\n keeps each message on its own line in the shared
    /// builder.
    /// </summary>
    public const string ErrorMessageInvalidTemplateToken = "Deliverys[{0}].DeliveryInfo.TemplateToken : Invalid TemplateToken({1})\r\n";
    private readonly IJobTaskDetailRepository jobTaskDetailRepository;
    private readonly ITemplateTokenRepository templateTokenRepository;
    private readonly ICompanyRepository companyRepository;
    private readonly ICompanyProfileRepository companyProfileRepository;
    private readonly IProductRepository productRepository;
    private readonly IRunningNumberSettingRepository runningNumberSettingRepository;
    private readonly ISystemUser systemUser;
    /// <summary>
    /// Profiles for the current delivery's company tax ID. Only the batch loop assigns this field,
    /// either from the per-call cache or from the repository. The seller-address fill step reads it
    /// to find a profile by tax ID and branch. It stays at its previous value when the current
    /// company lacks the CompanyProfile flag, but the fill step returns before reading it in that
    /// case.
    /// </summary>
    private List<valdaRia.Domain.Core.Models.CompanyProfile> companyProfiles;
    /// <summary>
    /// Feature flags of the company that owns the delivery being validated. The batch loop
    /// overwrites it before each per-delivery check, and the seller-address fill step reads it to
    /// decide whether to run at all. Because this is instance state, the value seen by a direct
    /// call to the per-delivery Validation is whatever the last batch iteration left.
    /// </summary>
    private EnabledFeatures enabledFeatures;
    public ValidationService(
        IJobTaskDetailRepository jobTaskDetailRepository,
        ITemplateTokenRepository templateTokenRepository,
        ICompanyRepository companyRepository,
        ICompanyProfileRepository companyProfileRepository,
        IProductRepository productRepository,
        IRunningNumberSettingRepository runningNumberSettingRepository,
        ISystemUser systemUser)
    {
        this.jobTaskDetailRepository = jobTaskDetailRepository;
        this.templateTokenRepository = templateTokenRepository;
        this.companyRepository = companyRepository;
        this.productRepository = productRepository;
        this.companyProfileRepository = companyProfileRepository;
        this.runningNumberSettingRepository = runningNumberSettingRepository;
        this.systemUser = systemUser;
    }

    /// <summary>
    /// Batch entry point. It returns one result whose Validate is false if any delivery fails, and
    /// whose ErrorMessage is every error line gathered across the batch. An item is added for each
    /// delivery, except deliveries whose product is flagged Unavailable, so Items can be shorter
    /// than DeliveryModels. For example, five deliveries with one Unavailable product give four
    /// items.
    /// </summary>
    public async Task<ValidationResult> Validation(DataImportModel dataImport)
    {
        var output = new ValidationResult();

        // A null import or an empty list returns straight away, with "No data." and no items. The
        // null check comes first, so DeliveryModels is not read on a null import.
        if (dataImport == null || dataImport.DeliveryModels.Count == 0)
        {
            output.Validate = false;
            output.ErrorMessage = "No data.";
            return output;
        }

        // The result starts as valid. Every later failure only sets it to false, so a single bad
        // delivery is enough to make the whole batch invalid.
        output.Validate = true;

        // Null-conditional access skips null deliveries and null DeliveryInfo. Empty and null
        // tokens are dropped, and Distinct means each token is sent to the database once, however
        // many deliveries share it.
        var templateTokens = dataImport.DeliveryModels.Select(it => it?.DeliveryInfo?.TemplateToken)
            .Where(it => !string.IsNullOrEmpty(it)).Distinct().ToList();


        // Templates are keyed by Token for lookup in the loop. ToDictionaryAsync throws if two
        // returned rows share a Token. AsNoTracking keeps these read-only rows out of the change
        // tracker.
        var templates = await templateTokenRepository.GetAll().AsNoTracking()
            .Where(it => templateTokens.Contains(it.Token))
            .ToDictionaryAsync(k => k.Token, v => v);

        // LinqKit predicate that starts as false, so each Or adds one template's (CompanyCode,
        // ProductCode, TemplateNo) triple. If no tokens resolved, the filter stays false and the
        // product query returns nothing. The foreach variable is fresh for each iteration, so each
        // clause captures its own template values.
        var filter = PredicateBuilder.New<valdaRia.Domain.Core.Models.Product>(false);
        foreach (var template in templates.Values)
        {
            filter = filter.Or(it => it.CompanyCode == template.CompanyCode && it.ProductCode == template.ProductCode && it.TemplateNo == template.TemplateNo);
        }

        // One query fetches the products for all resolved templates. The loop below matches each
        // delivery's template against this in-memory list instead of querying again.
        var products = await productRepository.GetAll().AsNoTracking().Where(filter).ToListAsync();

        // Company codes come only from the products that were found, so a template whose product
        // is missing adds no company to the query.
        var companyIds = products.Select(it => it.CompanyCode).Distinct().ToList();

        // Companies are keyed by CompanyCode. As with the templates, ToDictionaryAsync throws if
        // two rows share a code.
        var companies = await companyRepository.GetAll().AsNoTracking()
            .Where(it => companyIds.Contains(it.CompanyCode))
            .ToDictionaryAsync(k => k.CompanyCode, v => v);


        // Shared error log for the whole batch. Items made by AddErrorValidateResultItem copy its
        // full contents at the moment they are created, so such an item also carries the messages
        // of earlier deliveries.
        var errorMessages = new StringBuilder();
        // Per-call cache from company tax ID to profiles. It stops deliveries of the same company
        // from loading the same profiles again. It lives only for this call.
        var taxIdCompanyProfiles = new Dictionary<string, List<valdaRia.Domain.Core.Models.CompanyProfile>>();

        for (int i = 0; i < dataImport.DeliveryModels.Count; i++)
        {
            var delivery = dataImport.DeliveryModels[i];
            // An empty token is not null, but it still fails TryGetValue because empty tokens were
            // never queried. Both cases get reason code 0.
            if (delivery?.DeliveryInfo?.TemplateToken == null || !templates!.TryGetValue(delivery.DeliveryInfo.TemplateToken, out var template))
            {

                errorMessages.AppendFormat(ErrorMessageInvalidTemplateToken, i, 0);
                AddErrorValidateResultItem(output, errorMessages, delivery);
                continue;
            }

            // Product lookup uses the same triple as the query filter. FirstOrDefault takes the
            // first match if several products share the triple.
            var product = products.FirstOrDefault(it => it.CompanyCode == template.CompanyCode
                                                        && it.ProductCode == template.ProductCode &&
                                                        it.TemplateNo == template.TemplateNo);

            if (product == null)
            {
                // The token resolved to a template, but no product row matched its company,
                // product and template number: reason code 1.
                errorMessages.AppendFormat(ErrorMessageInvalidTemplateToken, i, 1);
                AddErrorValidateResultItem(output, errorMessages, delivery);
                continue;
            }

            // A product flagged Unavailable is skipped without error and without an item. The
            // batch stays valid for that delivery, and none of the field checks run.
            if (product.CustomDeliverySetting.HasFlag(CustomDeliverySettings.Unavailable))
            {
                continue;
            }

            if (!companies.TryGetValue(product.CompanyCode, out var company))
            {
                // The product's company was not returned by the company query: reason code 2.
                errorMessages.AppendFormat(ErrorMessageInvalidTemplateToken, i, 2);
                AddErrorValidateResultItem(output, errorMessages, delivery);
                continue;
            }

            // Set before the per-delivery check so the seller-address fill step, which is reached
            // deep inside that check, sees this company's flags.
            this.enabledFeatures = company.EnabledFeatures;

            // Get Profile
            if (company.EnabledFeatures.HasFlag(EnabledFeatures.CompanyProfile) && !taxIdCompanyProfiles.TryGetValue(company.TaxId, out companyProfiles))
            {
                // Runs only when CompanyProfile is enabled and the tax ID is not cached yet. On a
                // cache hit, TryGetValue has already set companyProfiles through its out argument.
                // With the flag off, the && stops before TryGetValue, so the field is left as it
                // was.
                companyProfiles = await companyProfileRepository.GetProfilesByTaxIdAsync(company.TaxId);
                taxIdCompanyProfiles.Add(company.TaxId, companyProfiles);
            }

            // Get Running Number
            var runningNumberSetting = await runningNumberSettingRepository.GetByCompanyCode(product.CompanyProfileCode);
            // The setting is looked up by the product's CompanyProfileCode. A null result, or one
            // with no active entry, counts as disabled. This flag becomes shouldCheckForDocumentNo
            // below, so ExchangedDocument.Id is required only when no active running-number
            // setting exists. For example, one active setting means a blank Id is accepted.
            var isRunningNumberDisabled = runningNumberSetting == null || !runningNumberSetting.Any(r => r.IsActive);

            // Validation
            var validationResult = await Validation(delivery, template, i, company.EnabledFeatures, isRunningNumberDisabled);

            // A failed delivery makes the whole batch invalid. AppendLine adds a further line
            // break after the item's own multi-line text.
            if (!validationResult.Validate)
            {
                output.Validate = false;
                errorMessages.AppendLine(validationResult.ErrorMessage);
            }

            // Valid and invalid items are both added, so callers can read per-document warnings
            // even when nothing failed.
            output.Items.Add(validationResult);
        }

        // Empty string when no delivery produced an error.
        output.ErrorMessage = errorMessages.ToString();

        return output;
    }

    /// <summary>
    /// Records a batch-level failure as its own item. The item's message is everything in the
    /// shared builder so far. Document number and type come from the first document only, and only
    /// when the delivery is non-null and has at least one document.
    /// </summary>
    private void AddErrorValidateResultItem(ValidationResult output, StringBuilder errorMessage, DeliveryModel? delivery = null)
    {
        output.Validate = false;

        var item = new ValidationItemResult()
        {
            Validate = output.Validate,
            ErrorMessage = errorMessage.ToString()
        };

        if (delivery != null && delivery.Documents.Count > 0)
        {
            // Only Documents[0] is read here, even when the delivery holds several documents.
            item.DocumentNo = delivery.Documents[0].Header.ExchangedDocument.Id;
            item.DocumentType = delivery.Documents[0].Header.ExchangedDocument.TypeCode;
        }

        output.Items.Add(item);
    }

    /// <summary>
    /// Existing document numbers are rejected unless the company has DuplicateInvoiceAllowed.
    /// </summary>
    private static bool ShouldCheckDocumentExist(EnabledFeatures enabledFeatures)
    {
        return !enabledFeatures.HasFlag(EnabledFeatures.DuplicateInvoiceAllowed);
    }

    /// <summary>
    /// Validates one delivery against its resolved template and returns a single item. Errors set
    /// Validate to false, while email and SMS format problems go only to WarningMessage and to
    /// ValidateEmail or ValidateSms. Defaults for index, features and shouldCheckForDocumentNo
    /// allow a direct call outside the batch loop. With EnabledFeatures.None, duplicates are
    /// checked and revise is reported as unavailable.
    /// </summary>
    public async Task<ValidationItemResult> Validation(
        DeliveryModel deliveryModel,
        valdaRia.Domain.Core.Models.TemplateToken template,
        int index = 0,
        EnabledFeatures enabledFeatures = EnabledFeatures.None,
        bool shouldCheckForDocumentNo = true)
    {
        // Yielding makes the method return to its caller before any validation work runs; the rest
        // continues as a continuation.
        await Task.Yield();

        // ValidateEmail and ValidateSms start as null, meaning "not checked". They become true or
        // false only when the delivery actually supplies addresses or numbers.
        var output = new ValidationItemResult()
        {
            Validate = true,
            ValidateEmail = null,
            ValidateSms = null,
            WarningMessage = string.Empty,
            ErrorMessage = string.Empty
        };

        var warningMessage = new StringBuilder();
        var errorMessage = new StringBuilder();

        try
        {
            // DocumentNo and DocumentType are taken from the first document up front, so even the
            // early duplicate return below identifies a document. The header check may overwrite
            // them later for each document.
            if (deliveryModel.Documents.Count > 0)
            {
                output.DocumentNo = deliveryModel.Documents[0].Header.ExchangedDocument.Id;
                output.DocumentType = deliveryModel.Documents[0].Header.ExchangedDocument.TypeCode;
            }

            // CustomAction is compared to "revise" ignoring case, so "Revise" or "REVISE" also
            // count. Other values, or no value, mean a normal submission.
            bool isRevise = (!string.IsNullOrEmpty(deliveryModel.DeliveryInfo.CustomAction) && deliveryModel.DeliveryInfo.CustomAction.Equals("revise", StringComparison.InvariantCultureIgnoreCase));

            //------ Check duplicate document
            // A revise the company may make is of an existing number, so it is not checked here.
            if (ShouldCheckDocumentExist(enabledFeatures) && !deliveryModel.IsPreview
                && !(enabledFeatures.HasFlag(EnabledFeatures.ReviseInvoice) && isRevise))
            {
                // The repository returns the numbers already on file for this company. Any hit
                // ends validation here.
                var messages = await jobTaskDetailRepository.IsExistDocumentNoByTypeAsync(template.CompanyCode, deliveryModel);
                if (messages.Count != 0)
                {
                    output.Validate = false;
                    foreach (string item in messages)
                        errorMessage.AppendLine($"DocumentNo {item} already exists.");

                    // Returning early skips every field check. WarningMessage stays the empty
                    // string set above, and ErrorMessage lists only the duplicate numbers.
                    output.ErrorMessage = errorMessage.ToString();
                    return output;
                }
            }

            // The email, SMS and token checks run once per delivery, before the documents. Their
            // messages therefore lead the text, ahead of document-level messages.
            ValidateEmail(deliveryModel, output, index, warningMessage, errorMessage);
            ValidateSms(deliveryModel, output, index, warningMessage, errorMessage);
            ValidateTemplateToken(deliveryModel, output, index, errorMessage);

            // A revise request from a company without ReviseInvoice is an error. The document
            // checks still run, so all other problems are reported too.
            if (!enabledFeatures.HasFlag(EnabledFeatures.ReviseInvoice) && isRevise)
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].DeliveryInfo.CustomAction : Feature not available.");
            }

            // Empty Documents is reported, and the loop below then does nothing.
            if (deliveryModel.Documents.Count == 0)
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Documents is empty");

            }


            for (int i = 0; i < deliveryModel.Documents.Count; i++)
            {
                string documentType = deliveryModel.Documents[i].Header.ExchangedDocument.TypeCode;
                // Each document of a permitted revise must already exist for this company, product
                // and template number, and must not have been sent yet. The sent check runs only
                // when the document exists, so a missing document gets just the "can not revise"
                // message.
                if (enabledFeatures.HasFlag(EnabledFeatures.ReviseInvoice) && isRevise)
                {
                    if (!await IsDocumentExistByCodeAsync(deliveryModel.Documents[i].Header.ExchangedDocument.Id, template.CompanyCode, template.ProductCode, template.TemplateNo))
                    {
                        output.Validate = false;
                        errorMessage.AppendLine($"{deliveryModel.Documents[i].Header.ExchangedDocument.Id} can not revise.");
                    }
                    else if (await IsSendedToRDAsync(deliveryModel.Documents[i].Header.ExchangedDocument.Id, template.CompanyCode, template.ProductCode, template.TemplateNo))
                    {
                        output.Validate = false;
                        errorMessage.AppendLine($"{deliveryModel.Documents[i].Header.ExchangedDocument.Id} is already submit to RD.");
                    }
                }

                // A missing type code is an error, and the purpose-code check is skipped because
                // it needs a type. The header and detail checks still run with that null or empty
                // type.
                if (string.IsNullOrEmpty(documentType))
                {
                    output.Validate = false;
                    errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.TypeCode is required.");
                }
                else
                {
                    if (!ValidationHelper.DocumentType(documentType))
                    {
                        output.Validate = false;
                        errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.TypeCode : Invalid value entered.");
                    }
                    // Purpose rules depend on the type code. Types matching none of the branches
                    // inside add nothing here.
                    ValidateDocumentPurposeCode(deliveryModel, output, index, errorMessage, documentType, i, warningMessage);
                }

                // An empty but non-null type passes the null guards in the header helpers. It then
                // matches no required-field list, so those fields are only format-checked.
                ValidateDocumentHeader(deliveryModel, output, index, errorMessage, documentType, i, shouldCheckForDocumentNo);

                if (deliveryModel.Documents[i].Details == null || deliveryModel.Documents[i].Details.Count == 0)
                {
                    output.Validate = false;
                    errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details is empty");
                }

                // When Details is null, Count is null and the lifted comparison is false, so the
                // loop body never runs. The empty-details error above has already been reported.
                for (int j = 0; j < deliveryModel.Documents[i].Details?.Count; j++)
                {
                    var detail = deliveryModel.Documents[i].Details[j];
                    ValidateDocumentDetail(output, index, errorMessage, documentType, i, detail, j);
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception, such as a null nested header part, ends the checks for this delivery.
            // It is turned into an error line of type name plus message and reported to
            // Exceptionless with the tag "Validation". Messages gathered before the throw are
            // kept.
            output.Validate = false;
            errorMessage.AppendLine(ex.GetType().FullName + ": " + ex.Message);
            ex.ToExceptionless().AddTags("Validation").Submit();
        }

        // Both builders are copied to the item on the normal path and after a caught exception
        // alike. The only path that skips this is the duplicate-number return.
        output.WarningMessage = warningMessage.ToString();
        output.ErrorMessage = errorMessage.ToString();

        return output;
    }

    /// <summary>
    /// Runs the four line-level checks in a fixed order. Each one only appends to the same builder
    /// and sets Validate, so one detail can yield messages from several groups.
    /// </summary>
    private static void ValidateDocumentDetail(ValidationItemResult output, int index, StringBuilder errorMessage, string documentType, int i, Detail detail, int j)
    {
        ValidateDocumentDetailIncludedSupplyChainTradeLineItem(output, index, errorMessage, i, detail, j);

        ValidateDocumentDetailApplicableTradeTax(output, index, errorMessage, documentType, i, detail, j);

        ValidateDocumentDetailSpecifiedTradeAllowance(output, index, errorMessage, i, detail, j);

        ValidateDocumentDetailSpecifiedTradeSettlementMonetarySummation(output, index, errorMessage, documentType, i, detail, j);
    }

    /// <summary>
    /// Checks the per-line totals. TaxTotalAmount is optional but must be numeric when given. The
    /// other two amounts are required only for certain type codes, and are otherwise format-checked
    /// even when empty.
    /// </summary>
    private static void ValidateDocumentDetailSpecifiedTradeSettlementMonetarySummation(ValidationItemResult output, int index, StringBuilder errorMessage, string documentType, int i, Detail detail, int j)
    {
        // Runs before the null-type guard, so it applies even when the document has no type code.
        if (!string.IsNullOrEmpty(detail.SpecifiedTradeSettlementMonetarySummation.TaxTotalAmount) && !ValidationHelper.Numeric(detail.SpecifiedTradeSettlementMonetarySummation.TaxTotalAmount))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeSettlementMonetarySummation.TaxTotalAmount : Invalid value entered.");
        }

        if (documentType == null)
        {
            return;
        }

        // NetLineTotalAmount is required for 80, 81, 388 and T02 through T06. For any other type,
        // or when it is present, it goes to the numeric check instead.
        if (string.IsNullOrEmpty(detail.SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount)
            && (documentType.Equals("80")
                       || documentType.Equals("81")
                       || documentType.Equals("388")
                       || documentType.Equals("T02")
                       || documentType.Equals("T03")
                       || documentType.Equals("T04")
                       || documentType.Equals("T05")
                       || documentType.Equals("T06")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(detail.SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount : Invalid value entered.");
            }
        }

        // NetIncludingTaxesLineTotalAmount has a shorter list than the field above: 80 and 81 are
        // left out. For example, a type-80 line with this field empty goes to the numeric check,
        // not the required error.
        if (string.IsNullOrEmpty(detail.SpecifiedTradeSettlementMonetarySummation.NetIncludingTaxesLineTotalAmount)
            && (documentType.Equals("388") || documentType.Equals("T02") || documentType.Equals("T03") || documentType.Equals("T04") || documentType.Equals("T05") || documentType.Equals("T06")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeSettlementMonetarySummation.NetIncludingTaxesLineTotalAmount is required.");
            return;
        }
        else
        {
            if (!ValidationHelper.Numeric(detail.SpecifiedTradeSettlementMonetarySummation.NetIncludingTaxesLineTotalAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeSettlementMonetarySummation.NetIncludingTaxesLineTotalAmount : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Line allowance block. It is optional as a whole, but once any of its four fields is set, all
    /// four are required.
    /// </summary>
    private static void ValidateDocumentDetailSpecifiedTradeAllowance(ValidationItemResult output, int index, StringBuilder errorMessage, int i, Detail detail, int j)
    {
        // All four fields empty means no allowance was given, so nothing is checked.
        if (string.IsNullOrEmpty(detail.SpecifiedTradeAllowance.ChargeIndicator) &&
            string.IsNullOrEmpty(detail.SpecifiedTradeAllowance.ActualAmount) &&
            string.IsNullOrEmpty(detail.SpecifiedTradeAllowance.ReasonCode) &&
            string.IsNullOrEmpty(detail.SpecifiedTradeAllowance.Reason))
        {
            return;
        }

        if (string.IsNullOrEmpty(detail.SpecifiedTradeAllowance.ChargeIndicator))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeAllowance.ChargeIndicator is required.");
        }
        else
        {
            // Exact, case-sensitive comparison: only the lowercase string "false" is accepted for
            // an allowance. The header charge block instead requires "true".
            if (detail.SpecifiedTradeAllowance.ChargeIndicator != "false")
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeAllowance.ChargeIndicator : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(detail.SpecifiedTradeAllowance.ActualAmount))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeAllowance.ActualAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(detail.SpecifiedTradeAllowance.ActualAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeAllowance.ActualAmount : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(detail.SpecifiedTradeAllowance.ReasonCode))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeAllowance.ReasonCode is required.");
        }
        else
        {
            if (!ValidationHelper.ChargeAllowanceType(detail.SpecifiedTradeAllowance.ReasonCode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeAllowance.ReasonCode : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(detail.SpecifiedTradeAllowance.Reason))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeAllowance.Reason is required.");
        }
        else
        {
            if (!ValidationHelper.Length(detail.SpecifiedTradeAllowance.Reason, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].SpecifiedTradeAllowance.Reason : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Line tax block. With no type code nothing is checked. For 80, 81, 388 and T02 through T04
    /// each field is required; for other types, such as T05 or T06, each field only gets its format
    /// check.
    /// </summary>
    private static void ValidateDocumentDetailApplicableTradeTax(ValidationItemResult output, int index, StringBuilder errorMessage, string documentType, int i, Detail detail, int j)
    {
        if (documentType == null)
        {
            return;
        }

        // The required lists here leave out T05 and T06, unlike the line totals, which include
        // them.
        if (string.IsNullOrEmpty(detail.ApplicableTradeTax.TypeCode)
            && (documentType.Equals("80")
                       || documentType.Equals("81")
                       || documentType.Equals("388")
                       || documentType.Equals("T02")
                       || documentType.Equals("T03")
                       || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].ApplicableTradeTax.TypeCode is required.");
        }
        else
        {
            if (!ValidationHelper.VatType(detail.ApplicableTradeTax.TypeCode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].ApplicableTradeTax.TypeCode : Invalid value entered.");
            }
        }


        if (string.IsNullOrEmpty(detail.ApplicableTradeTax.CalculatedRate)
            && (documentType.Equals("80")
                       || documentType.Equals("81")
                       || documentType.Equals("388")
                       || documentType.Equals("T02")
                       || documentType.Equals("T03")
                       || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].ApplicableTradeTax.CalculatedRate is required.");
        }
        else
        {
            if (!ValidationHelper.Percentage(detail.ApplicableTradeTax.CalculatedRate))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].ApplicableTradeTax.CalculatedRate : Invalid value entered.");
            }
        }


        if (string.IsNullOrEmpty(detail.ApplicableTradeTax.BasisAmount)
            && (documentType.Equals("80")
                       || documentType.Equals("81")
                       || documentType.Equals("388")
                       || documentType.Equals("T02")
                       || documentType.Equals("T03")
                       || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].ApplicableTradeTax.BasisAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(detail.ApplicableTradeTax.BasisAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].ApplicableTradeTax.BasisAmount : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(detail.ApplicableTradeTax.CalculatedAmount)
            && (documentType.Equals("80")
                       || documentType.Equals("81")
                       || documentType.Equals("388")
                       || documentType.Equals("T02")
                       || documentType.Equals("T03")
                       || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].ApplicableTradeTax.CalculatedAmount is required.");
            return;
        }
        else
        {
            if (!ValidationHelper.Numeric(detail.ApplicableTradeTax.CalculatedAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].ApplicableTradeTax.CalculatedAmount : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Line item fields. LineId, Name, ChargeAmount and BilledQuantity are always required. Id and
    /// BilledQuantityUnit are checked only when present. These rules do not depend on the document
    /// type.
    /// </summary>
    private static void ValidateDocumentDetailIncludedSupplyChainTradeLineItem(ValidationItemResult output, int index, StringBuilder errorMessage, int i, Detail detail, int j)
    {
        if (string.IsNullOrEmpty(detail.IncludedSupplyChainTradeLineItem.LineId))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.LineId is required.");
        }
        else
        {
            // ValidationHelper.Length is used as a maximum length here, matching the "maximum
            // length" wording the seller checks give for the same helper: LineId may be at most 35
            // characters.
            if (!ValidationHelper.Length(detail.IncludedSupplyChainTradeLineItem.LineId, 35))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.LineId : Invalid value entered.");
            }
        }

        if (!string.IsNullOrEmpty(detail.IncludedSupplyChainTradeLineItem.Id))
        {
            if (!ValidationHelper.Length(detail.IncludedSupplyChainTradeLineItem.Id, 35))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.Id : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(detail.IncludedSupplyChainTradeLineItem.Name))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.Name is required.");
        }
        else
        {
            if (!ValidationHelper.Length(detail.IncludedSupplyChainTradeLineItem.Name, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.Name : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(detail.IncludedSupplyChainTradeLineItem.ChargeAmount))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.ChargeAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(detail.IncludedSupplyChainTradeLineItem.ChargeAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.ChargeAmount : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(detail.IncludedSupplyChainTradeLineItem.BilledQuantity))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.BilledQuantity is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(detail.IncludedSupplyChainTradeLineItem.BilledQuantity))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.BilledQuantity : Invalid value entered.");
            }
        }


        // The unit is optional, but when present it must pass the ISO unit-of-measure check.
        if (!string.IsNullOrEmpty(detail.IncludedSupplyChainTradeLineItem.BilledQuantityUnit))
        {
            if (!ValidationHelper.IsoUnitMeasure(detail.IncludedSupplyChainTradeLineItem.BilledQuantityUnit))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Details[{j}].IncludedSupplyChainTradeLineItem.BilledQuantityUnit : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Runs the header groups in a fixed order for document i: exchanged document, seller, buyer,
    /// referenced document, tax, allowance, charge, totals. Errors from every group are gathered
    /// rather than stopping at the first.
    /// </summary>
    private void ValidateDocumentHeader(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, string documentType, int i, bool shouldCheckForDocumentNo)
    {
        // The exchanged-document check is async in signature only. Blocking on it here keeps the
        // header order and lets its exceptions reach the caller's catch.
        ValidateDocumentHeaderExchangedDocument(deliveryModel, output, index, errorMessage, i, shouldCheckForDocumentNo).GetAwaiter().GetResult();

        ValidateDocumentHeaderSellerTradeParty(deliveryModel, output, index, errorMessage, i);

        // The buyer party is checked only when a type code exists and it is neither T05 nor T06. A
        // null type skips the buyer entirely, but an empty string does not.
        if (documentType != null && !documentType.Equals("T05") && !documentType.Equals("T06"))
        {
            ValidateDocumentHeaderBuyerTradePartyNonAbbreviated(deliveryModel, output, index, errorMessage, i);
        }

        ValidateDocumentHeaderAdditionalReferencedDocument(deliveryModel, output, index, errorMessage, i);

        ValidateDocumentHeaderApplicableTradeTax(deliveryModel, output, index, errorMessage, documentType, i);

        ValidateDocumentHeaderSpecifiedTradeAllowance(deliveryModel, output, index, errorMessage, i);

        ValidateDocumentHeaderSpecifiedTradeCharge(deliveryModel, output, index, errorMessage, i);

        ValidateDocumentHeaderSpecifiedTradeSettlementHeaderMonetarySummation(deliveryModel, output, index, errorMessage, documentType, i);
    }

    /// <summary>
    /// Header totals. With a null type nothing is checked. OriginalInformationAmount and
    /// DifferenceSalesInformationAmount are required only for 80 and 81, and are numeric-checked
    /// when present for any type.
    /// </summary>
    private static void ValidateDocumentHeaderSpecifiedTradeSettlementHeaderMonetarySummation(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, string documentType, int i)
    {
        if (documentType == null)
        {
            return;
        }

        // An empty value for a type other than 80 or 81 is accepted silently, without going
        // through the numeric check.
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.OriginalInformationAmount))
        {
            if (documentType.Equals("80") || documentType.Equals("81"))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.OriginalInformationAmount is required.");
            }
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.OriginalInformationAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.OriginalInformationAmount : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.DifferenceSalesInformationAmount))
        {
            if (documentType.Equals("80") || documentType.Equals("81"))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.DifferenceSalesInformationAmount is required.");
            }
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.DifferenceSalesInformationAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.DifferenceSalesInformationAmount : Invalid value entered.");
            }
        }

        ValidateDocumentHeaderSpecifiedTradeSettlementHeaderMonetarySummationAmount(deliveryModel, output, index, errorMessage, documentType, i);
    }

    /// <summary>
    /// Continues the header totals. Each amount has its own list of types that require it; outside
    /// that list the value goes to the numeric check. The allowance and charge totals are always
    /// optional.
    /// </summary>
    private static void ValidateDocumentHeaderSpecifiedTradeSettlementHeaderMonetarySummationAmount(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, string documentType, int i)
    {
        // LineTotalAmount is required only for 388 and T02 through T04, so a type-80 document
        // falls through to the numeric check.
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.LineTotalAmount)
            && (documentType.Equals("388") || documentType.Equals("T02") || documentType.Equals("T03")
                                          || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.LineTotalAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.LineTotalAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.LineTotalAmount : Invalid value entered.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.AllowanceTotalAmount))
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.AllowanceTotalAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.AllowanceTotalAmount : Invalid value entered.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.ChargeTotalAmount))
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.ChargeTotalAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.ChargeTotalAmount : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxBasisTotalAmount)
            && (documentType.Equals("80") || documentType.Equals("81") || documentType.Equals("388") || documentType.Equals("T02") || documentType.Equals("T03")
                || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxBasisTotalAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxBasisTotalAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxBasisTotalAmount : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxTotalAmount)
            && (documentType.Equals("80") || documentType.Equals("81") || documentType.Equals("388") || documentType.Equals("T02") || documentType.Equals("T03")
                || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxTotalAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxTotalAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxTotalAmount : Invalid value entered.");
            }
        }

        // GrandTotalAmount has the widest list: 80, 81, 388 and T02 through T06. For example, a
        // T05 receipt needs a grand total but not a tax total.
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.GrandTotalAmount)
            && (documentType.Equals("80") || documentType.Equals("81") || documentType.Equals("388") || documentType.Equals("T02") || documentType.Equals("T03")
                || documentType.Equals("T04") || documentType.Equals("T05") || documentType.Equals("T06")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.GrandTotalAmount is required.");
            return;
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeSettlementHeaderMonetarySummation.GrandTotalAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeSettlementHeaderMonetarySummation.GrandTotalAmount : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Header charge block. It is optional as a whole, but all four fields are required once any is
    /// set. ChargeIndicator must be the exact string "true", in contrast to the allowance blocks.
    /// </summary>
    private static void ValidateDocumentHeaderSpecifiedTradeCharge(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.ChargeIndicator) &&
            string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.ActualAmount) &&
            string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.ReasonCode) &&
            string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.Reason))
        {
            return;
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.ChargeIndicator))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeCharge.ChargeIndicator is required.");
        }
        else
        {
            // Case-sensitive ordinal comparison, so "True" is rejected.
            if (deliveryModel.Documents[i].Header.SpecifiedTradeCharge.ChargeIndicator != "true")
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeCharge.ChargeIndicator : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.ActualAmount))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeCharge.ActualAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.ActualAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeCharge.ActualAmount : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.ReasonCode))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeCharge.ReasonCode is required.");
        }
        else
        {
            if (!ValidationHelper.ChargeAllowanceType(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.ReasonCode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeCharge.ReasonCode : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.Reason))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeCharge.Reason is required.");
        }
        else
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.SpecifiedTradeCharge.Reason, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeCharge.Reason : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Header allowance block. It follows the same all-or-nothing rule as the charge block, but
    /// ChargeIndicator must be exactly "false".
    /// </summary>
    private static void ValidateDocumentHeaderSpecifiedTradeAllowance(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.ChargeIndicator) &&
            string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.ActualAmount) &&
            string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.ReasonCode) &&
            string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.Reason))
        {
            return;
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.ChargeIndicator))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeAllowance.ChargeIndicator is required.");
        }
        else
        {
            // Only the lowercase string "false" passes; "False" or "0" produce the invalid-value
            // error.
            if (deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.ChargeIndicator != "false")
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeAllowance.ChargeIndicator : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.ActualAmount))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeAllowance.ActualAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.ActualAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeAllowance.ActualAmount : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.ReasonCode))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeAllowance.ReasonCode is required.");
        }
        else
        {
            if (!ValidationHelper.ChargeAllowanceType(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.ReasonCode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeAllowance.ReasonCode : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.Reason))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeAllowance.Reason is required.");
        }
        else
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.SpecifiedTradeAllowance.Reason, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SpecifiedTradeAllowance.Reason : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Header tax block. It follows the same rules as the line tax block: nothing with a null type,
    /// each field required for 80, 81, 388 and T02 through T04, otherwise a format check only.
    /// </summary>
    private static void ValidateDocumentHeaderApplicableTradeTax(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, string documentType, int i)
    {
        if (documentType == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.ApplicableTradeTax.TypeCode)
            && (documentType.Equals("80")
                       || documentType.Equals("81")
                       || documentType.Equals("388")
                       || documentType.Equals("T02")
                       || documentType.Equals("T03")
                       || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ApplicableTradeTax.TypeCode is required.");
        }
        else
        {
            if (!ValidationHelper.VatType(deliveryModel.Documents[i].Header.ApplicableTradeTax.TypeCode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ApplicableTradeTax.TypeCode : Invalid value entered.");
            }
        }


        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.ApplicableTradeTax.CalculatedRate)
            && (documentType.Equals("80")
                       || documentType.Equals("81")
                       || documentType.Equals("388")
                       || documentType.Equals("T02")
                       || documentType.Equals("T03")
                       || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ApplicableTradeTax.CalculatedRate is required.");
        }
        else
        {
            if (!ValidationHelper.Percentage(deliveryModel.Documents[i].Header.ApplicableTradeTax.CalculatedRate))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ApplicableTradeTax.CalculatedRate : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.ApplicableTradeTax.BasisAmount)
            && (documentType.Equals("80")
                       || documentType.Equals("81")
                       || documentType.Equals("388")
                       || documentType.Equals("T02")
                       || documentType.Equals("T03")
                       || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ApplicableTradeTax.BasisAmount is required.");
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.ApplicableTradeTax.BasisAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ApplicableTradeTax.BasisAmount : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.ApplicableTradeTax.CalculatedAmount)
            && (documentType.Equals("80")
                       || documentType.Equals("81")
                       || documentType.Equals("388")
                       || documentType.Equals("T02")
                       || documentType.Equals("T03")
                       || documentType.Equals("T04")))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ApplicableTradeTax.CalculatedAmount is required.");
            return;
        }
        else
        {
            if (!ValidationHelper.Numeric(deliveryModel.Documents[i].Header.ApplicableTradeTax.CalculatedAmount))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ApplicableTradeTax.CalculatedAmount : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Referenced-document block. It is skipped when all three fields are empty; otherwise the ID,
    /// date and reference type are all required.
    /// </summary>
    private static void ValidateDocumentHeaderAdditionalReferencedDocument(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.AdditionalReferencedDocument.IssueAssignedId) &&
            string.IsNullOrEmpty(deliveryModel.Documents[i].Header.AdditionalReferencedDocument.IssueDateTime) &&
            string.IsNullOrEmpty(deliveryModel.Documents[i].Header.AdditionalReferencedDocument.ReferenceTypeCode))
        {
            return;
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.AdditionalReferencedDocument.IssueAssignedId))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.AdditionalReferencedDocument.IssueAssignedId is required.");
        }
        else
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.AdditionalReferencedDocument.IssueAssignedId, 35))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.AdditionalReferencedDocument.IssueAssignedId : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.AdditionalReferencedDocument.IssueDateTime))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.AdditionalReferencedDocument.IssueDateTime is required.");
        }
        else
        {
            // The date must pass ValidationHelper.Datetime. The message states the expected form
            // yyyy-MM-ddTHH:mm:ss.
            if (!ValidationHelper.Datetime(deliveryModel.Documents[i].Header.AdditionalReferencedDocument.IssueDateTime))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.AdditionalReferencedDocument.IssueDateTime : Invalid value entered. (Format is yyyy-MM-ddTHH:mm:ss)");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.AdditionalReferencedDocument.ReferenceTypeCode))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.AdditionalReferencedDocument.ReferenceTypeCode is required.");
        }
        else
        {
            // The reference type must be a code accepted by the same DocumentType check used for
            // the document's own TypeCode.
            if (!ValidationHelper.DocumentType(deliveryModel.Documents[i].Header.AdditionalReferencedDocument.ReferenceTypeCode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.AdditionalReferencedDocument.ReferenceTypeCode : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Buyer party checks. Name and TaxId are required. The tax ID rules depend on whether the
    /// document carries ExcelMetadata, and so does the choice between the two address checks. The
    /// address lines, scheme ID and country are checked afterwards in every case.
    /// </summary>
    private static void ValidateDocumentHeaderBuyerTradePartyNonAbbreviated(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage,
        int i)
    {
        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.Id))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.BuyerTradeParty.Id, 35))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.Id : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.Name))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.Name is required.");
        }
        else
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.BuyerTradeParty.Name, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.Name : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.TaxId))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.TaxId is required.");
        }
        else
        {
            // Documents with ExcelMetadata get the stricter scheme-aware tax ID check. Other
            // documents get only the plain TaxId check further down.
            if (deliveryModel.Documents[i].ExcelMetadata?.Count > 0)
            {
                var taxId = deliveryModel.Documents[i].Header.BuyerTradeParty.TaxId;
                // Generic Enum.TryParse is case-sensitive and fails on a null or unknown scheme.
                // In that case the mismatch check below is skipped.
                var isExpectedType = Enum.TryParse(deliveryModel.Documents[i].Header.BuyerTradeParty.TaxIdSchemeId, out TaxIdType expectedTaxIdType);
                var verifiedTaxIdType = ValidationHelper.GetTaxIdType(taxId);
                // The declared scheme must agree with the type derived from the value itself. The
                // added hint names the expected format for TXID and NIDN; any other scheme ends
                // the message with a plain period.
                if (isExpectedType && expectedTaxIdType != verifiedTaxIdType)
                {
                    output.Validate = false;
                    var msg = $"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.TaxId : '{taxId}' is not valid for tax ID type {deliveryModel.Documents[i].Header.BuyerTradeParty.TaxIdSchemeId}";
                    msg +=
                        expectedTaxIdType switch
                        {
                            TaxIdType.TXID => " (Tax ID must be 13-digit number and Branch No. must be 5-digit number).",
                            TaxIdType.NIDN => " (Tax ID must be 13-digit number).",
                            _ => ".",
                        };
                    errorMessage.AppendLine(msg);
                }

                // For a TXID value longer than 13 characters, the part from index 13 onward is
                // treated as the branch number. For example, an 18-character value gives a
                // 5-character branch and a 13-character tax ID.
                if (verifiedTaxIdType == TaxIdType.TXID)
                {
                    if (taxId.Length > 13)
                    {
                        // Range slice from index 13 to the end. Its length is whatever follows the
                        // 13th character, and ValidationHelper.BranchNo decides whether that
                        // length is acceptable.
                        var branchNo = taxId[13..];
                        if (!ValidationHelper.BranchNo(branchNo))
                        {
                            output.Validate = false;
                            errorMessage.AppendLine($"BranchNo: Invalid value entered (must be 5-digit number).");
                        }
                        // Only the first 13 characters go on to the TaxId check, so the branch
                        // digits do not affect it.
                        taxId = taxId[..13];
                    }
                }

                if (!ValidationHelper.TaxId(taxId))
                {
                    output.Validate = false;
                    errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.TaxId : Invalid value entered.");
                }
            }
            else
            {
                // Without ExcelMetadata the whole value, including any branch suffix, goes to
                // ValidationHelper.TaxId.
                if (!ValidationHelper.TaxId(deliveryModel.Documents[i].Header.BuyerTradeParty.TaxId))
                {
                    output.Validate = false;
                    errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.TaxId : Invalid value entered.");
                }
            }
        }

        // Documents with ExcelMetadata use the structured address rules, unless an entry is marked
        // SkipDocument. Every other document uses the rule that accepts either AddressLine1 or the
        // structured fields.
        if (deliveryModel.Documents[i].ExcelMetadata.Count > 0 && !deliveryModel.Documents[i].ExcelMetadata.Any(it => it.SkipDocument))
        {
            ValidateExcelHeaderBuyerTradePartyAddress(deliveryModel, output, index, errorMessage, i);
        }
        else
        {
            ValidateDocumentHeaderBuyerTradePartyAddress(deliveryModel, output, index, errorMessage, i);
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.AddressLine2))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.BuyerTradeParty.AddressLine2, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.AddressLine2 : Invalid value entered.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.Line3))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.BuyerTradeParty.Line3, 70))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.Line3 : Invalid value entered.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.Line4))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.BuyerTradeParty.Line4, 70))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.Line4 : Invalid value entered.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.Line5))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.BuyerTradeParty.Line5, 70))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.Line5 : Invalid value entered.");
            }
        }

        var taxIdSchemeId = deliveryModel.Documents[i].Header.BuyerTradeParty.TaxIdSchemeId;
        // The scheme is optional, but when present it must be the exact name of a TaxIdType
        // member, and "Invalid" is rejected even if it is one. Enum.IsDefined with a string
        // compares names with case sensitivity.
        NotNullThenVerify($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.TaxIdSchemeId", taxIdSchemeId,
            (value) => Enum.IsDefined(typeof(TaxIdType), value)
                       && value != "Invalid", output, errorMessage);

        ValidateDocumentHeaderBuyerTradePartyAddressCountry(deliveryModel, output, index, errorMessage, i);
    }

    /// <summary>
    /// Buyer country rules. CountryId is required. For "TH" a postcode is required and goes through
    /// the PostCode check; for any other country, postcode and building number are optional and
    /// limited to 16 characters.
    /// </summary>
    private static void ValidateDocumentHeaderBuyerTradePartyAddressCountry(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.CountryId))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CountryId is required.");
            // Returning here keeps the Equals call below from running on a null CountryId.
            return;
        }
        else
        {
            if (!ValidationHelper.Country(deliveryModel.Documents[i].Header.BuyerTradeParty.CountryId))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CountryId : Invalid value entered.");
            }
        }

        // Current-culture, case-insensitive comparison, so "th" also selects the stricter postcode
        // rule.
        if (deliveryModel.Documents[i].Header.BuyerTradeParty.CountryId.Equals("TH", StringComparison.CurrentCultureIgnoreCase))
        {
            if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.Postcode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"When Header.BuyerTradeParty.CountryId is \"TH\" Then Header.BuyerTradeParty.Postcode is required. ");
            }
            else
            {
                if (!ValidationHelper.PostCode(deliveryModel.Documents[i].Header.BuyerTradeParty.Postcode))
                {
                    output.Validate = false;
                    errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.Postcode : Invalid value entered.");
                }
            }
        }
        else
        {
            // Outside "TH", a postcode only has a length limit of 16, not the PostCode format.
            if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.Postcode))
            {
                if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.BuyerTradeParty.Postcode, 16))
                {
                    output.Validate = false;
                    errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.Postcode : Invalid value entered.");
                }
            }

            if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.BuyerTradeParty.BuildingNumber))
            {
                if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.BuyerTradeParty.BuildingNumber, 16))
                {
                    output.Validate = false;
                    errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.BuildingNumber : Invalid value entered.");
                }
            }
        }
    }

    /// <summary>
    /// Buyer address for documents without ExcelMetadata, or with a skipped document. Either
    /// AddressLine1 alone, or BuildingName together with the three administrative names, is
    /// required. When AddressLine1 is present the structured fields are not checked at all.
    /// </summary>
    private static void ValidateDocumentHeaderBuyerTradePartyAddress(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        var AddressLine1 = deliveryModel.Documents[i].Header.BuyerTradeParty.AddressLine1;
        var BuildingName = deliveryModel.Documents[i].Header.BuyerTradeParty.BuildingName;
        var CountrySubDivisionName = deliveryModel.Documents[i].Header.BuyerTradeParty.CountrySubDivisionName;
        var CityName = deliveryModel.Documents[i].Header.BuyerTradeParty.CityName;
        var CitySubDivisionName = deliveryModel.Documents[i].Header.BuyerTradeParty.CitySubDivisionName;

        // All five fields empty gives one combined message listing both accepted forms, and
        // nothing else is checked.
        if (string.IsNullOrEmpty(AddressLine1)
            && string.IsNullOrEmpty(BuildingName)
            && string.IsNullOrEmpty(CountrySubDivisionName)
            && string.IsNullOrEmpty(CityName)
            && string.IsNullOrEmpty(CitySubDivisionName)
            )
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].(Header.BuyerTradeParty.AddressLine1 is required OR " + Environment.NewLine + $"Deliverys[{index}].(Header.BuyerTradeParty.BuildingName AND " + Environment.NewLine +
                                    $"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CountrySubDivisionName AND " + Environment.NewLine + $"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CityName AND " + Environment.NewLine + $"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CitySubDivisionName is required.))");
            return;
        }

        // AddressLine1 takes precedence: once it passes or fails its 256-character limit, the
        // method returns. For example, AddressLine1 set with an invalid CityName produces no
        // CityName error.
        if (!string.IsNullOrEmpty(AddressLine1))
        {
            if (!ValidationHelper.Length(AddressLine1, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.AddressLine1 : Invalid value entered.");
            }
            // This return is why the structured fields below are only reached when AddressLine1 is
            // empty.
            return;
        }

        if (string.IsNullOrEmpty(BuildingName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.BuildingName is required.");
        }
        else
        {
            if (!ValidationHelper.Length(BuildingName, 70))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.BuildingName : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(CountrySubDivisionName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CountrySubDivisionName is required.");
        }
        else
        {
            if (!ValidationHelper.SubCountry(CountrySubDivisionName))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CountrySubDivisionName : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(CityName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CityName is required.");
        }
        else
        {
            // CityName is checked against the given CountrySubDivisionName. The area names are
            // validated as a chain: province, then district within it, then subdistrict within the
            // district.
            if (!ValidationHelper.District(CityName, CountrySubDivisionName))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CityName : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(CitySubDivisionName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CitySubDivisionName is required.");
        }
        else
        {
            // The subdistrict is checked against CityName, which completes the chain begun by
            // SubCountry.
            if (!ValidationHelper.SubDistrict(CitySubDivisionName, CityName))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CitySubDivisionName : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Structured buyer address for documents with ExcelMetadata. BuildingNumber and the three area
    /// names are all required. IsNullOrWhiteSpace means a value of only spaces counts as missing
    /// here, unlike the IsNullOrEmpty checks elsewhere.
    /// </summary>
    private static void ValidateExcelHeaderBuyerTradePartyAddress(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        var BuildingNumber = deliveryModel.Documents[i].Header.BuyerTradeParty.BuildingNumber;
        var CountrySubDivisionName = deliveryModel.Documents[i].Header.BuyerTradeParty.CountrySubDivisionName;
        var CityName = deliveryModel.Documents[i].Header.BuyerTradeParty.CityName;
        var CitySubDivisionName = deliveryModel.Documents[i].Header.BuyerTradeParty.CitySubDivisionName;

        // BuildingNumber is required on this path, with a 16-character limit. On the non-TH
        // country path it is optional.
        if (string.IsNullOrWhiteSpace(BuildingNumber))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.BuildingNumber is required.");
        }
        else if (!ValidationHelper.Length(BuildingNumber, 16))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.BuildingNumber : maximum length is 16.");
        }

        if (string.IsNullOrWhiteSpace(CountrySubDivisionName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CountrySubDivisionName is required.");
        }
        else if (!ValidationHelper.SubCountry(CountrySubDivisionName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CountrySubDivisionName : Invalid value entered.");
        }

        if (string.IsNullOrWhiteSpace(CityName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CityName is required.");
        }
        else if (!ValidationHelper.District(CityName, CountrySubDivisionName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CityName : Invalid value entered.");
        }

        if (string.IsNullOrWhiteSpace(CitySubDivisionName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CitySubDivisionName is required.");
        }
        else if (!ValidationHelper.SubDistrict(CitySubDivisionName, CityName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.BuyerTradeParty.CitySubDivisionName : Invalid value entered.");
        }
    }

    /// <summary>
    /// Seller party checks. Id is optional, up to 35 characters; Name and TaxId are required. These
    /// run before the country check, which may fill empty seller fields from a company profile, so
    /// a Name or AddressLine1 filled there is not reflected in this document's earlier
    /// required-field messages.
    /// </summary>
    private void ValidateDocumentHeaderSellerTradeParty(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SellerTradeParty.Id))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.SellerTradeParty.Id, 35))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.Id : Invalid value entered.");
            }
        }

        // Reads Name as it is before any profile fill for this document.
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SellerTradeParty.Name))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.Name is required.");
        }
        else
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.SellerTradeParty.Name, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.Name : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SellerTradeParty.TaxId))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.TaxId is required.");
        }
        else
        {
            if (!ValidationHelper.TaxId(deliveryModel.Documents[i].Header.SellerTradeParty.TaxId))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.TaxId : Invalid value entered.");
            }
        }

        // Checks AddressLine1 and the extra address lines before the country step, so this is also
        // before any profile fill.
        ValidateDocumentHeaderSellerTradePartyAddress(deliveryModel, output, index, errorMessage, i);

        ValidateDocumentHeaderSellerTradePartyAddressCountry(deliveryModel, output, index, errorMessage, i);

        // Runs after the country step, so province, district and subdistrict codes filled from a
        // profile are checked here.
        ValidateDocumentHeaderSellerTradePartyAddressSubCountry(deliveryModel, output, index, errorMessage, i);
    }

    /// <summary>
    /// Seller area names. They are skipped when all three are empty; once any is set, all three are
    /// required and checked as a province, district, subdistrict chain.
    /// </summary>
    private static void ValidateDocumentHeaderSellerTradePartyAddressSubCountry(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        var CountrySubDivisionName = deliveryModel.Documents[i].Header.SellerTradeParty.CountrySubDivisionName;
        var CityName = deliveryModel.Documents[i].Header.SellerTradeParty.CityName;
        var CitySubDivisionName = deliveryModel.Documents[i].Header.SellerTradeParty.CitySubDivisionName;

        // Outside "TH" all three may be left empty together. Under "TH" the country step has
        // already required them.
        if (string.IsNullOrEmpty(CountrySubDivisionName) && string.IsNullOrEmpty(CityName) && string.IsNullOrEmpty(CitySubDivisionName))
        {
            return;
        }

        if (string.IsNullOrEmpty(CountrySubDivisionName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CountrySubDivisionName is required.");
        }
        else
        {
            if (!ValidationHelper.SubCountry(CountrySubDivisionName))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CountrySubDivisionName : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(CityName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CityName is required.");
        }
        else
        {
            if (!ValidationHelper.District(CityName, CountrySubDivisionName))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CityName : Invalid value entered.");
            }
        }

        if (string.IsNullOrEmpty(CitySubDivisionName))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CitySubDivisionName is required.");
        }
        else
        {
            if (!ValidationHelper.SubDistrict(CitySubDivisionName, CityName))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CitySubDivisionName : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// Seller country rules. CountryId is required. For "TH" the profile fill runs, and then
    /// postcode, area codes and building number are required. Otherwise only postcode and building
    /// number are checked, and only when present.
    /// </summary>
    private void ValidateDocumentHeaderSellerTradePartyAddressCountry(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SellerTradeParty.CountryId))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CountryId is required.");
            return;
        }
        else
        {
            if (!ValidationHelper.Country(deliveryModel.Documents[i].Header.SellerTradeParty.CountryId))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CountryId : Invalid value entered.");
            }
        }

        // Current-culture, case-insensitive match, as on the buyer side.
        if (deliveryModel.Documents[i].Header.SellerTradeParty.CountryId.Equals("TH", StringComparison.CurrentCultureIgnoreCase))
        {
            // Runs before the required checks below, so fields filled from a matching profile
            // count as supplied. It edits every document in the delivery, not only document i.
            TryFixSellerTradePartyAddress(deliveryModel);

            RequireAndVerify($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.Postcode", deliveryModel.Documents[i].Header.SellerTradeParty.Postcode, ValidationHelper.PostCode, output, errorMessage, $"When Header.SellerTradeParty.CountryId is \"TH\" Then ");
            // Under "TH" the area fields must pass the Numeric check, so codes are expected rather
            // than names. The SubCountry and District checks then run on the same values.
            RequireAndVerify($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CityName", deliveryModel.Documents[i].Header.SellerTradeParty.CityName, ValidationHelper.Numeric, output, errorMessage, $"When Header.SellerTradeParty.CountryId is \"TH\" Then ");
            RequireAndVerify($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CitySubDivisionName", deliveryModel.Documents[i].Header.SellerTradeParty.CitySubDivisionName, ValidationHelper.Numeric, output, errorMessage, $"When Header.SellerTradeParty.CountryId is \"TH\" Then ");
            RequireAndVerify($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.CountrySubDivisionName", deliveryModel.Documents[i].Header.SellerTradeParty.CountrySubDivisionName, ValidationHelper.Numeric, output, errorMessage, $"When Header.SellerTradeParty.CountryId is \"TH\" Then ");
            RequireAndVerify($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.BuildingNumber", deliveryModel.Documents[i].Header.SellerTradeParty.BuildingNumber, value => ValidationHelper.Length(value, 16), output, errorMessage, $"When Header.SellerTradeParty.CountryId is \"TH\" Then ");
        }
        else
        {
            // Outside "TH" the postcode still uses the PostCode format, but only when it is
            // present.
            NotNullThenVerify($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.Postcode", deliveryModel.Documents[i].Header.SellerTradeParty.Postcode, ValidationHelper.PostCode, output, errorMessage);
            NotNullThenVerify($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.BuildingNumber", deliveryModel.Documents[i].Header.SellerTradeParty.BuildingNumber, value => ValidationHelper.Length(value, 16), output, errorMessage);
        }
    }

    /// <summary>
    /// Fills empty seller fields of every document in the delivery from the company profile whose
    /// tax ID and branch match the seller TaxId. It only runs when the current company has
    /// CompanyProfile. Fields already set are never overwritten. The input model is changed in
    /// place, so callers see the filled values after validation.
    /// </summary>
    private void TryFixSellerTradePartyAddress(DeliveryModel deliveryModel)
    {
        // Reads the instance field set by the batch loop, so the flags come from the company of
        // the delivery currently being validated.
        if (!enabledFeatures.HasFlag(EnabledFeatures.CompanyProfile))
        {
            return;
        }

        // Loops over all documents each time it is called. With several "TH" documents it runs
        // once per such document, but fields already filled are left as they are.
        foreach (var document in deliveryModel.Documents)
        {
            var headerSellerTradeParty = document.Header.SellerTradeParty;
            // The seller TaxId holds the 13-character tax ID followed by the 5-character branch
            // number. For example, an 18-character value splits into characters 0–12 as the tax ID
            // and the last 5 as the branch. A shorter or missing value has no branch and matches no
            // profile.
            if (!(headerSellerTradeParty.TaxId?.Length >= 18))
            {
                continue;
            }

            // The first 13 characters give the tax ID.
            var taxId = headerSellerTradeParty.TaxId.Substring(0, 13);
            var branchNo = headerSellerTradeParty.TaxId;
            branchNo = branchNo.Substring(branchNo.Length - 5, 5);
            // companyProfiles holds the profiles loaded for this company's tax ID. A seller whose
            // tax ID and branch match none of them is left unchanged.
            var sellerProfile = companyProfiles.FirstOrDefault(it => it.TaxId == taxId && it.BranchNo == branchNo);
            if (sellerProfile != null)
            {
                // Each field is filled only when empty. CountryId defaults to "TH", and the area
                // fields take the profile's codes, which match the Numeric rule applied
                // afterwards.
                if (string.IsNullOrEmpty(headerSellerTradeParty.CountryId))
                {
                    headerSellerTradeParty.CountryId = "TH";
                }

                if (string.IsNullOrEmpty(headerSellerTradeParty.CountrySubDivisionName))
                {
                    headerSellerTradeParty.CountrySubDivisionName = sellerProfile.ProvinceCode;
                }

                if (string.IsNullOrEmpty(headerSellerTradeParty.CityName))
                {
                    headerSellerTradeParty.CityName = sellerProfile.DistrictCode;
                }

                if (string.IsNullOrEmpty(headerSellerTradeParty.CitySubDivisionName))
                {
                    headerSellerTradeParty.CitySubDivisionName = sellerProfile.SubDistrictCode;
                }

                if (string.IsNullOrEmpty(headerSellerTradeParty.Postcode))
                {
                    headerSellerTradeParty.Postcode = sellerProfile.PostCode;
                }

                if (string.IsNullOrEmpty(headerSellerTradeParty.AddressLine1))
                {
                    headerSellerTradeParty.AddressLine1 = sellerProfile.Address1;
                }

                if (string.IsNullOrEmpty(headerSellerTradeParty.BuildingNumber))
                {
                    headerSellerTradeParty.BuildingNumber = sellerProfile.BuildingNumber;
                }

                if (string.IsNullOrEmpty(headerSellerTradeParty.Name))
                {
                    headerSellerTradeParty.Name = sellerProfile.CompanyName;
                }

                if (string.IsNullOrEmpty(headerSellerTradeParty.BuildingName))
                {
                    headerSellerTradeParty.BuildingName = sellerProfile.BuildingName;
                }
            }
        }
    }

    /// <summary>
    /// Field check with a required rule: empty adds "{key} is required {suffix}" and returns false;
    /// otherwise it defers to NotNullThenVerify. For example, an empty seller postcode under "TH"
    /// reports the key followed by the "When ... Then " suffix.
    /// </summary>
    private static bool RequireAndVerify(string key, string? value, Func<string, bool> verify, ValidationItemResult output, StringBuilder errorMessage, string suffix = null)
    {
        if (string.IsNullOrEmpty(value))
        {
            // The suffix comes after "is required", so the result reads "... is required When
            // Header.SellerTradeParty.CountryId is \"TH\" Then ".
            errorMessage.AppendLine($"{key} is required {suffix}");
            output.Validate = false;
            return false;
        }

        return NotNullThenVerify(key, value, verify, output, errorMessage);
    }

    /// <summary>
    /// Optional field check: an empty value passes with no message. Otherwise verify must return
    /// true, or "{key} : Invalid value entered." is added and Validate is set to false. The return
    /// value is true when no message was added.
    /// </summary>
    private static bool NotNullThenVerify(string key, string? value, Func<string, bool> verify, ValidationItemResult output, StringBuilder errorMessage)
    {
        if (string.IsNullOrEmpty(value))
        {
            return true;
        }

        if (!verify(value))
        {
            errorMessage.AppendLine($"{key} : Invalid value entered.");
            output.Validate = false;
            return false;
        }

        return true;
    }

    private static void ValidateDocumentHeaderSellerTradePartyAddress(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i)
    {
        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SellerTradeParty.AddressLine1))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.AddressLine1 is required.");
        }
        else
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.SellerTradeParty.AddressLine1, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.AddressLine1 : Exceeds maximum length of 256 characters.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SellerTradeParty.AddressLine2))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.SellerTradeParty.AddressLine2, 256))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.AddressLine2 : Exceeds maximum length of 256 characters.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SellerTradeParty.Line3))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.SellerTradeParty.Line3, 70))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.Line3 : Exceeds maximum length of 70 characters.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SellerTradeParty.Line4))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.SellerTradeParty.Line4, 70))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.Line4 : Exceeds maximum length of 70 characters.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.SellerTradeParty.Line5))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.SellerTradeParty.Line5, 70))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.SellerTradeParty.Line5 : Exceeds maximum length of 70 characters.");
            }
        }
    }

    /// <summary>
    /// Document number and type are copied onto the result only when the Id is within 35
    /// characters, or when the missing-Id branch runs. An Id that is too long leaves the DocumentNo
    /// set earlier by the caller in place. The body has no await, so its checks run to the end
    /// before the call returns; the caller takes the result with GetAwaiter().GetResult(), so an
    /// exception thrown here reaches the caller's catch.
    /// </summary>
    private static async Task ValidateDocumentHeaderExchangedDocument(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, int i, bool shouldCheckForDocumentNo)
    {
        // The non-short-circuit & evaluates both sides, and the Id is required only when
        // shouldCheckForDocumentNo is true. With the flag false, a blank Id goes to the else
        // branch and only gets the length check.
        if (string.IsNullOrWhiteSpace(deliveryModel.Documents[i].Header.ExchangedDocument.Id) & shouldCheckForDocumentNo)
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.Id is required.");
            // Even on a missing Id the item gets this document's (blank) number and type,
            // overwriting what was copied from the first document.
            output.DocumentNo = deliveryModel.Documents[i].Header.ExchangedDocument.Id;
            output.DocumentType = deliveryModel.Documents[i].Header.ExchangedDocument.TypeCode;
        }
        else
        {
            // When the Id is longer than 35 characters, the result keeps the document number set
            // earlier.
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.ExchangedDocument.Id, 35))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.Id : Exceeds maximum length of 35 characters.");
            }
            else
            {
                output.DocumentNo = deliveryModel.Documents[i].Header.ExchangedDocument.Id;
                output.DocumentType = deliveryModel.Documents[i].Header.ExchangedDocument.TypeCode;
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.ExchangedDocument.Name))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.Name is required.");
        }
        else
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.ExchangedDocument.Name, 35))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.Name : Exceeds maximum length of 35 characters.");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.ExchangedDocument.IssueDateTime))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.IssueDateTime is required.");
        }
        else
        {
            if (!ValidationHelper.Datetime(deliveryModel.Documents[i].Header.ExchangedDocument.IssueDateTime))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.IssueDateTime : Invalid value entered. (Format is yyyy-MM-ddTHH:mm:ss)");
            }
        }

        if (string.IsNullOrEmpty(deliveryModel.Documents[i].Header.ExchangedDocument.CreationDateTime))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.CreationDateTime is required.");
        }
        else
        {
            if (!ValidationHelper.Datetime(deliveryModel.Documents[i].Header.ExchangedDocument.CreationDateTime))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.CreationDateTime : Invalid value entered. (Format is yyyy-MM-ddTHH:mm:ss)");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.ExchangedDocument.Subject))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.ExchangedDocument.Subject, 500))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.Subject : Exceeds maximum length of 500 characters.");
            }
        }

        if (!string.IsNullOrEmpty(deliveryModel.Documents[i].Header.ExchangedDocument.Content))
        {
            if (!ValidationHelper.Length(deliveryModel.Documents[i].Header.ExchangedDocument.Content, 500))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.Content : Exceeds maximum length of 500 characters.");
            }
        }
    }

    /// <summary>
    /// Chooses the purpose-code rule by type code. 80 and 81 require a code. T01, 388, T02, T03 and
    /// T04 check it only when present. T05, T06 and T07 only get a warning. Any other type adds
    /// nothing.
    /// </summary>
    private static void ValidateDocumentPurposeCode(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage, string documentType, int i, StringBuilder warningMessage)
    {
        var purposeCode = deliveryModel.Documents[i].Header.ExchangedDocument.PurposeCode;
        var purpose = deliveryModel.Documents[i].Header.ExchangedDocument.Purpose;
        // documentType is non-null here, because the caller calls this only in the branch where
        // the type code is present.
        if (documentType.Equals("80"))
        {
            ValidateDocumentPurposeCode80(output, index, errorMessage, i, purposeCode, purpose);
        }
        else if (documentType.Equals("81"))
        {
            ValidateDocumentPurposeCode81(output, index, errorMessage, i, purposeCode, purpose);
        }
        else if (documentType.Equals("T01"))
        {
            ValidateDocumentPurposeCodeT01(output, index, errorMessage, i, purposeCode, purpose);
        }
        else if (documentType.Equals("388") || documentType.Equals("T02") || documentType.Equals("T04"))
        {
            ValidateDocumentPurposeCode388(output, index, errorMessage, i, purposeCode, purpose);
        }
        else if (documentType.Equals("T03"))
        {
            ValidateDocumentPurposeCodeT03(output, index, errorMessage, i, purposeCode, purpose);
        }
        else if (documentType.Equals("T05") || documentType.Equals("T06") || documentType.Equals("T07"))
        {
            // A warning, not an error: these types stay valid but the item carries the "RD not
            // supported" note.
            warningMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.TypeCode : RD not supported.");
        }
    }

    /// <summary>
    /// For T03 the code is optional, and when given it may be from either the RCT or the TIV set.
    /// </summary>
    private static void ValidateDocumentPurposeCodeT03(ValidationItemResult output, int index, StringBuilder errorMessage, int i, string purposeCode, string purpose)
    {
        if (string.IsNullOrEmpty(purposeCode))
        {
            return;
        }

        // Invalid only when the code is in neither set. The Other-purpose rule still runs
        // afterwards.
        if (!ValidationHelper.PurposeCodeRCT(purposeCode) && !ValidationHelper.PurposeCodeTIV(purposeCode))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.PurposeCode Invalid value entered.");
        }
        ValidateDocumentOtherPurpose(output, index, errorMessage, i, purposeCode, purpose);
    }

    /// <summary>
    /// Used for 388, T02 and T04. The code is optional and, when given, must be in the TIV set.
    /// </summary>
    private static void ValidateDocumentPurposeCode388(ValidationItemResult output, int index, StringBuilder errorMessage, int i, string purposeCode, string purpose)
    {
        if (string.IsNullOrEmpty(purposeCode))
        {
            return;
        }

        if (!ValidationHelper.PurposeCodeTIV(purposeCode))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.PurposeCode Invalid value entered.");
        }
        ValidateDocumentOtherPurpose(output, index, errorMessage, i, purposeCode, purpose);
    }

    /// <summary>
    /// For T01 the code is optional and, when given, must be in the RCT set. The Other-purpose rule
    /// is checked only when a code is present.
    /// </summary>
    private static void ValidateDocumentPurposeCodeT01(ValidationItemResult output, int index, StringBuilder errorMessage, int i, string purposeCode, string purpose)
    {
        if (!string.IsNullOrEmpty(purposeCode))
        {
            if (!ValidationHelper.PurposeCodeRCT(purposeCode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.PurposeCode Invalid value entered.");
            }
            ValidateDocumentOtherPurpose(output, index, errorMessage, i, purposeCode, purpose);
        }
    }

    /// <summary>
    /// For type 81 the code is required and must be in the CDN set. The Other-purpose rule runs
    /// even when the code fails that set check.
    /// </summary>
    private static void ValidateDocumentPurposeCode81(ValidationItemResult output, int index, StringBuilder errorMessage, int i, string purposeCode, string purpose)
    {
        if (string.IsNullOrEmpty(purposeCode))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.PurposeCode is required.");
        }
        else
        {
            if (!ValidationHelper.PurposeCodeCDN(purposeCode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.PurposeCode Invalid value entered.");
            }
            ValidateDocumentOtherPurpose(output, index, errorMessage, i, purposeCode, purpose);
        }
    }

    /// <summary>
    /// For type 80 the code is required and must be in the DBN set. An invalid code still goes on
    /// to the Other-purpose rule.
    /// </summary>
    private static void ValidateDocumentPurposeCode80(ValidationItemResult output, int index, StringBuilder errorMessage, int i, string purposeCode, string purpose)
    {
        if (string.IsNullOrEmpty(purposeCode))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.PurposeCode is required.");
        }
        else
        {
            if (!ValidationHelper.PurposeCodeDBN(purposeCode))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.PurposeCode Invalid value entered.");
            }
            ValidateDocumentOtherPurpose(output, index, errorMessage, i, purposeCode, purpose);
        }
    }

    /// <summary>
    /// When the code is one ValidationHelper.PurposeCodeOther accepts, the free-text Purpose must
    /// be given as well. Any other code leaves Purpose optional.
    /// </summary>
    private static void ValidateDocumentOtherPurpose(ValidationItemResult output, int index, StringBuilder errorMessage, int i, string purposeCode, string purpose)
    {
        if (ValidationHelper.PurposeCodeOther(purposeCode) && string.IsNullOrEmpty(purpose))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].Document[{i}].Header.ExchangedDocument.Purpose is required.");
        }
    }

    /// <summary>
    /// The token must be present and pass the GUID format check. In the batch flow it has already
    /// resolved to a template, so this check matters mostly when the per-delivery method is called
    /// directly.
    /// </summary>
    private static void ValidateTemplateToken(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder errorMessage)
    {
        if (string.IsNullOrEmpty(deliveryModel.DeliveryInfo.TemplateToken))
        {
            output.Validate = false;
            errorMessage.AppendLine($"Deliverys[{index}].DeliveryInfo.TemplateToken is required.");
        }
        else
        {
            if (!ValidationHelper.GUID(deliveryModel.DeliveryInfo.TemplateToken))
            {
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].DeliveryInfo.TemplateToken : Invalid value entered.");
            }
        }
    }

    /// <summary>
    /// SMS numbers. Nothing is checked, and ValidateSms stays null, when SMSTelNo1 is empty and the
    /// custom list is null or empty. A bad format is only a warning; a SMSTelNo1 longer than 15
    /// characters is an error and fails the item.
    /// </summary>
    private static void ValidateSms(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder warningMessage, StringBuilder errorMessage)
    {
        if (string.IsNullOrEmpty(deliveryModel.DeliveryInfo.SMSTelNo1) && deliveryModel.DeliveryInfo.CustomSMSTelNos?.Any() != true)
        {
            return;
        }

        // Set to true before the checks, so any later problem below can turn it to false.
        output.ValidateSms = true;
        if (!string.IsNullOrEmpty(deliveryModel.DeliveryInfo.SMSTelNo1))
        {
            if (!ValidationHelper.Mobile(deliveryModel.DeliveryInfo.SMSTelNo1))
            {
                output.ValidateSms = false;
                warningMessage.AppendLine($"Deliverys[{index}].DeliveryInfo.SMSTelNo1 : Invalid value entered.");
            }

            // Checked separately from the format: a number can pass ValidationHelper.Mobile and
            // still fail the delivery here. For example, a 16-character number adds the "data too
            // long" error.
            if (deliveryModel.DeliveryInfo.SMSTelNo1.Length > 15)
            {
                output.ValidateSms = false;
                output.Validate = false;
                errorMessage.AppendLine($"Deliverys[{index}].DeliveryInfo.SMSTelNo1 : '{deliveryModel.DeliveryInfo.SMSTelNo1}' data too long");
            }
        }

        // Every custom number is checked, and a bad one only adds a warning. The message calls
        // them SMSTelNo[j], using the index in CustomSMSTelNos.
        if (deliveryModel.DeliveryInfo.CustomSMSTelNos?.Any() is true)
        {
            for (int j = 0; j < deliveryModel.DeliveryInfo.CustomSMSTelNos.Count; j++)
            {
                if (!ValidationHelper.Mobile(deliveryModel.DeliveryInfo.CustomSMSTelNos[j]))
                {
                    output.ValidateSms = false;
                    warningMessage.AppendLine($"Deliverys[{index}].DeliveryInfo.SMSTelNo[{j}] : Invalid value entered.");
                }
            }
        }
    }

    /// <summary>
    /// Email addresses. They are skipped, with ValidateEmail left null, when both address fields
    /// are empty and the custom list is null or empty. Problems here only add warnings and set
    /// ValidateEmail to false; Validate is never changed.
    /// </summary>
    private static void ValidateEmail(DeliveryModel deliveryModel, ValidationItemResult output, int index, StringBuilder warningMessage, StringBuilder errorMessage)
    {
        if (string.IsNullOrEmpty(deliveryModel.DeliveryInfo.EmailAddress1) &&
            string.IsNullOrEmpty(deliveryModel.DeliveryInfo.EmailAddress2)
            && deliveryModel.DeliveryInfo.CustomEmailAddresses?.Any() != true)
        {
            return;
        }

        output.ValidateEmail = true;
        // EmailAddress1 is checked whenever any address is given, even if it is itself empty. For
        // example, a delivery with only EmailAddress2 still passes an empty EmailAddress1 to the
        // Email check.
        if (!ValidationHelper.Email(deliveryModel.DeliveryInfo.EmailAddress1))
        {
            output.ValidateEmail = false;
            warningMessage.AppendLine($"Deliverys[{index}].DeliveryInfo.EmailAddress1 : Invalid value entered.");
        }

        // EmailAddress2 is checked only when present.
        if (!string.IsNullOrEmpty(deliveryModel.DeliveryInfo.EmailAddress2) &&
            !ValidationHelper.Email(deliveryModel.DeliveryInfo.EmailAddress2))
        {
            output.ValidateEmail = false;
            warningMessage.AppendLine($"Deliverys[{index}].DeliveryInfo.EmailAddress2 : Invalid value entered.");
        }

        if (deliveryModel.DeliveryInfo.CustomEmailAddresses?.Any() is true)
        {
            for (int j = 0; j < deliveryModel.DeliveryInfo.CustomEmailAddresses.Count; j++)
            {
                if (!ValidationHelper.Email(deliveryModel.DeliveryInfo.CustomEmailAddresses[j]))
                {
                    output.ValidateEmail = false;
                    warningMessage.AppendLine($"Deliverys[{index}].DeliveryInfo.CustomEmailAddresses[{j}] : Invalid value entered.");
                }
            }
        }
    }

    /// <summary>
    /// Passes straight through to the job-task repository. Used by the revise check to confirm the
    /// document exists for this company, product and template number.
    /// </summary>
    public Task<bool> IsDocumentExistByCodeAsync(string documentCode, string companyCode, string productCode, string templateNo)
    {
        return jobTaskDetailRepository.IsDocumentExistByCodeAsync(documentCode, companyCode, productCode, templateNo);
    }

    /// <summary>
    /// Passes through to the repository's sent-document lookup, with the same key as the existence
    /// check. A true result blocks a revise.
    /// </summary>
    public Task<bool> IsSendedToRDAsync(string documentCode, string companyCode, string productCode, string templateNo)
    {
        return jobTaskDetailRepository.IsDocumentSentByCodeAsync(documentCode, companyCode, productCode, templateNo);
    }

    /// <summary>
    /// Validates a manual job task generation request before processing:
    /// 1. Company Code Validation: Verifies that the company code of every document
    ///    (JobTaskDetails[].CompanyCode) equals the company code of the task (task.CompanyCode).
    /// 2. Duplicate Detection: Checks for document numbers that already exist to prevent duplicate
    ///    document generation.
    /// </summary>
    /// <param name="task">The job task manual DTO containing the task configuration and document details 
    /// to be validated</param>
    public async Task<ValidationResult> Validation(JobTaskManualDto task)
    {
        // Initialize validation result with valid status as default
        var result = new ValidationResult { Validate = true };
        // General messages are joined into ErrorMessage at the end, while per-document details go
        // into Items.
        var errorMessage = new List<string>();

        // VALIDATION 1: Company Code Validation
        // Check if all company codes in JobTaskDetails match the company code in the task
        // Note: All documents must belong to the same company as specified in task.CompanyCode
        var invalidCompanies = task.JobTaskDetails
            .Where(it => it.CompanyCode != task.CompanyCode)
            .ToList();

        // If there are mismatched company codes, add them to the result and mark as invalid
        if (invalidCompanies.Any())
        {
            errorMessage.Add($"All company in JobTaskDetails must equal to JobTask company");
            result.Items.AddRange(invalidCompanies.Select(it => new ValidationItemResult()
            {
                ErrorMessage = $"Company `{it.CompanyCode}` is not equal to `{task.CompanyCode}`",
                DocumentNo = it.DocumentNo,
                DocumentType = it.DocumentType
            }));
        }

        // VALIDATION 2: Duplicate Document Number Check
        // Check if document numbers already exist
        // This prevents duplicate documents from being created
        var duplicateDocuments = await jobTaskDetailRepository.IsExistDocumentNoByTypeAsync(task);
        // The duplicate check runs even when company codes failed, so both kinds of problem are
        // reported in one pass.
        if (duplicateDocuments.Count > 0)
        {
            errorMessage.Add($"Duplicate document found");
            result.Items.AddRange(duplicateDocuments
                .Select(it =>
                {
                    string errorMsg;
                    // Companies and DocumentNo duplicates both use the repository's own message;
                    // any other DuplicateType value gets the fixed text "Unknown duplicate".
                    switch (it.DuplicateType)
                    {
                        case JobTaskManualDuplicateType.Companies:
                        {
                            errorMsg = it.ErrorMessage;
                            break;
                        }
                        case JobTaskManualDuplicateType.DocumentNo:
                        {
                            errorMsg = it.ErrorMessage;
                            break;
                        }
                        default:
                            errorMsg = "Unknown duplicate";
                            break;
                    }
                    return new ValidationItemResult()
                    {
                        ErrorMessage = errorMsg,
                        DocumentNo = it.DocumentNo,
                        DocumentType = it.DocumentType
                    };
                }));
        }

        // Either source of failure makes the result invalid. For example, a company mismatch plus
        // a duplicate gives "All company in JobTaskDetails must equal to JobTask company;
        // Duplicate document found".
        if (errorMessage.Count > 0 || result.Items.Count > 0)
        {
            result.Validate = false;
            result.ErrorMessage = string.Join("; ", errorMessage);
        }

        // Return the final validation result with all validation errors (if any)
        return result;
    }
}
