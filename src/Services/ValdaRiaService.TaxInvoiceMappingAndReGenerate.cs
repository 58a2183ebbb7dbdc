/*
 * Turns a TaxInvoiceViewModel into the generator's one-header document model in two ways, and
 * sends logged requests through the generator again. The first mapper copies line and header
 * amounts from the input unchanged. The HSM mapper recomputes each line's net, VAT and gross
 * amounts and derives the header totals from those sums. Both mappers look up the seller's company
 * profile by a tax id and systemUser.CompanyCode. They fill the seller's address from that profile
 * and the buyer's fields from BuyerDetail. ReGenerateService reads each job task's logged JSON,
 * splits its delivery models by template token and sends each group to
 * generatorService.ReGenerate, collecting the error messages.
 */
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Domain.Core.Helpers;
using valdaRia.Domain.Core.Interfaces;
using Microsoft.Extensions.Configuration;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.Models;
using MediatR;
using Newtonsoft.Json;
using valdaRia.Core.Generator.ViewModels;

namespace valdaRia.Core.Generator.Services;


public partial class ValdaRiaService : IETaxGoService
{
    /// <summary>
    /// Builds an import model holding exactly one document, with every amount taken from the view
    /// model as given. The input must already hold its per-line and header totals. The profile
    /// lookup must return a profile, because its fields are read directly. ItemProducts and
    /// BuyerDetail must be non-null, since both are always dereferenced.
    /// </summary>
    public async Task<DataImportModelOneHeader> MapDataFromGenericModelToValdaRiaOneHeader(TaxInvoiceViewModel data)
    {
        // The untrimmed join is also sent whole as the seller's TaxId, while the trimmed part
        // becomes the seller Id and the profile lookup key.
        var key = data.SellerKey + data.BranchCode;
        // SellerKey and BranchCode are joined and the last five characters are dropped. For
        // example, a 13-character SellerKey plus BranchCode "00001" gives 18 characters, and the
        // first 13 become taxId. The joined string must be at least 5 characters long, or
        // Substring throws ArgumentOutOfRangeException.
        var taxId = key.Substring(0, key.Length - 5);
        // A null remark becomes an empty string, so the document always carries a Remark value.
        var remark = data.Remark ?? "";
        // The profile is matched on both the trimmed tax id and the current system user's company
        // code.
        var companyProfile = await companyProfileRepository.GetCompanyProfileByTaxId(taxId, systemUser.CompanyCode);
        // Delivery type is fixed to "1" and SMS alerts are off. A PDF password is generated from
        // the buyer's TaxID and CustomerType only when the profile's IsSendPdfPassword is true;
        // otherwise it is empty.
        var deliveryInfo = new DeliveryInfo
        {
            EmailAddress1 = data.Email,
            SMSTelNo1 = data.Mobile,
            CompanyCode = companyProfile.CompanyCode,
            eDeliveryType = "1",
            IsAlertbySMS = "0",
            Password = companyProfile?.IsSendPdfPassword == true ? PasswordHelper.GeneratePassword(data.BuyerDetail.TaxID, data.BuyerDetail.CustomerType) : "",
            TemplateToken = data.TemplateToken,
            JobTaskRequestId = ""
        };
        var details = new List<Detail>();
        // Adds one Detail per item, in input order, and an empty list gives a document with no
        // details. Line amounts are the item's own TotalAmount, TotalVATAmount and TotalNetAmount
        // converted to strings, not recomputed from price, quantity and discount.
        foreach (var item in data.ItemProducts)
        {
            var detail = new Detail
            {
                IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                {
                    LineId = item.Number,
                    Id = item.ProductCode,
                    Name = item.ProductName,
                    Description = item.Description ?? "",
                    ChargeAmount = item.PricePerItem.ToString(),
                    BilledQuantity = item.Quantity.ToString(),
                    BilledQuantityUnit = item.UnitName,
                },
                ApplicableTradeTax = new DApplicableTradeTax
                {
                    TypeCode = "VAT",
                    CalculatedRate = item.PercentVAT.ToString(),
                    BasisAmount = item.TotalAmount.ToString(),
                    CalculatedAmount = item.TotalVATAmount.ToString(),
                },
                SpecifiedTradeAllowance = new DSpecifiedTradeAllowance
                {
                    ChargeIndicator = "false",
                    ActualAmount = item.Discount.ToString(),
                    ReasonCode = "95",
                    Reason = "ส่วนลดจากราคา",
                },
                SpecifiedTradeSettlementMonetarySummation = new DSpecifiedTradeSettlementMonetarySummation
                {
                    TaxTotalAmount = item.TotalVATAmount.ToString(),
                    NetLineTotalAmount = item.TotalAmount.ToString(),
                    NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString()
                }
            };
            details.Add(detail);
        }
        // With no DisCount object the header allowance amount is "0". A null, empty or whitespace
        // description falls back to the same fixed Thai reason used on every line discount.
        var discountAmount = data.DisCount?.Amount.ToString() ?? "0";
        var discountReason = string.IsNullOrWhiteSpace(data.DisCount?.Description) 
            ? "ส่วนลดจากราคา" 
            : data.DisCount.Description;
        // Header totals are passed through, with LineTotalAmount and BasisAmount both set from
        // TotalItemAmount. The header VAT rate is fixed at "7" whatever the items' PercentVAT.
        // Buyer AddressLine1 is the text before the first space of Address, or null when Address
        // is null. The referenced document and the trade charge are sent with empty strings.
        var header = new Header
        {
            ExchangedDocument = new HExchangedDocument
            {
                Id = data.DocumentNo,
                Name = "document_type_388",
                TypeCode = "388",
                IssueDateTime = data.IssueDateTime,
                CreationDateTime = data.CreatedDate,
            },
            SellerTradeParty = new HSellerTradeParty
            {
                Id = taxId,
                Name = companyProfile.CompanyName,
                TaxId = key,
                Postcode = companyProfile.PostCode,
                AddressLine1 = companyProfile.Address1,
                AddressLine2 = companyProfile.Address2,
                CountryId = companyProfile.CountryCode,
                CityName = companyProfile.DistrictCode,
                CitySubDivisionName = companyProfile.SubDistrictCode,
                CountrySubDivisionName = companyProfile.ProvinceCode,
                BuildingNumber = companyProfile.BuildingNumber
            },
            BuyerTradeParty = new HBuyerTradeParty
            {
                Id = data.DocumentNo,
                Name = data.BuyerDetail.CustomerName,
                TaxId = data.BuyerDetail.TaxID,
                Postcode = data.BuyerDetail.PostCode,
                AddressLine1 = data.BuyerDetail.Address?.Split(' ')[0],
                AddressLine2 = data.BuyerDetail.Address,
                CountryId = "TH",
                CityName = data.BuyerDetail.District,
                CitySubDivisionName = data.BuyerDetail.SubDistrict,
                CountrySubDivisionName = data.BuyerDetail.Province,
                TaxIdSchemeId = data.BuyerDetail.CustomerType,
                PhoneNumber= data.Mobile
            },
            AdditionalReferencedDocument = new HAdditionalReferencedDocument
            {
                IssueAssignedId = "",
                IssueDateTime = "",
                ReferenceTypeCode = "",
            },
            ApplicableTradeTax = new HApplicableTradeTax
            {
                CurrencyCode = "THB",
                TypeCode = "VAT",
                CalculatedRate = "7",
                BasisAmount = data.TotalItemAmount,
                CalculatedAmount = data.TaxTotalAmount,
                IsIncludeVat = data.IncludedVAT,
            },
            SpecifiedTradeAllowance = new HSpecifiedTradeAllowance
            {
                ChargeIndicator = "false",
                ActualAmount = discountAmount,
                ReasonCode = "95",
                Reason = discountReason,
            },
            SpecifiedTradeCharge = new HSpecifiedTradeCharge
            {
                ChargeIndicator = "",
                ActualAmount = "",
                ReasonCode = "",
                Reason = "",
            },
            SpecifiedTradeSettlementHeaderMonetarySummation = new HSpecifiedTradeSettlementHeaderMonetarySummation
            {
                OriginalInformationAmount = "0",
                DifferenceSalesInformationAmount = "0",
                LineTotalAmount = data.TotalItemAmount,
                TaxBasisTotalAmount = data.TaxBasisTotalAmount,
                TaxTotalAmount = data.TaxTotalAmount,
                GrandTotalAmount = data.GrandTotal,
            },
        };
        // The single document is wrapped in a one-element list inside the returned import model.
        return new DataImportModelOneHeader
        {
            Documents = new List<DocumentOneHeader>
            {
                new DocumentOneHeader
                {
                    DeliveryInfo = deliveryInfo,
                    Header = header,
                    Details = details,
                    Remark = remark,
                }
            }
        };
    }

    /// <summary>
    /// Recomputes amounts from price, quantity, discount and PercentVAT instead of reading the
    /// input totals. It returns the DocumentOneHeader itself, typed as object, rather than a
    /// DataImportModelOneHeader wrapper. SellerKey is used for the profile lookup as it stands,
    /// without removing a branch suffix.
    /// </summary>
    public async Task<object?> MapDataFromGenericModelToValdaRiaOneHeaderForHSM(TaxInvoiceViewModel data)
    {
        var companyProfile = await companyProfileRepository.GetCompanyProfileByTaxId(data.SellerKey, systemUser.CompanyCode);
        // In this variant the PDF password is the last four characters of the buyer's TaxID. When
        // passwords are on, that TaxID must be at least four characters long or Substring throws.
        // The template token is a fixed value instead of data.TemplateToken.
        var deliveryInfo = new DeliveryInfo
        {
            EmailAddress1 = data.Email,
            SMSTelNo1 = data.Mobile,
            CompanyCode = companyProfile.CompanyCode,
            eDeliveryType = "1",
            IsAlertbySMS = "0",
            Password = companyProfile?.IsSendPdfPassword == true ? data.BuyerDetail.TaxID.Substring(data.BuyerDetail.TaxID.Length - 4) : "",
            TemplateToken = "f48ff378-9370-4d54-9fed-82cd6ffaa2db",
            JobTaskRequestId = ""
        };

        // The header VAT multiplier is the highest item rate as a fraction, so items at 7% and 0%
        // give 0.07. With no items it stays 0, and the included-VAT branch then yields zero tax.
        decimal vatMul = 0m;
        foreach (var item in data.ItemProducts)
        {
            vatMul = Math.Max(vatMul, item.PercentVAT /100);
        }
        // These running totals collect, over all lines, the net after line discount, the VAT, and
        // the net plus VAT.
        decimal allTotalAmount = 0, allVatAmount = 0, allAmountIncVat = 0;
        var details = new List<Detail>();
        foreach (var item in data.ItemProducts)
        {
            // The line discount is taken before VAT. For example, 3 × 50 with a discount of 10
            // gives a net of 140, VAT of 9.8 at 7%, and 149.8 gross.
            var itemTotalAmount = item.Quantity * item.PricePerItem - item.Discount;
            // Line VAT is always added on top of the net, whatever data.IncludedVAT says. Only the
            // header totals below change with that flag.
            var itemVatAmount = itemTotalAmount * item.PercentVAT / 100;
            var itemAmountIncVat = itemTotalAmount + itemVatAmount;

            allTotalAmount += itemTotalAmount;
            allVatAmount += itemVatAmount;
            allAmountIncVat += itemAmountIncVat;

            var detail = new Detail
            {
                IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                {
                    LineId =  item.Number,
                    Id = item.ProductCode,
                    Name = item.ProductName,
                    ChargeAmount = item.PricePerItem.ToString(),
                    BilledQuantity = item.Quantity.ToString(),
                    BilledQuantityUnit = item.UnitName,
                },
                ApplicableTradeTax = new DApplicableTradeTax
                {
                    TypeCode = "VAT",
                    CalculatedRate = item.PercentVAT.ToString(),
                    BasisAmount = itemTotalAmount.ToString(),
                    CalculatedAmount = itemVatAmount.ToString(),
                },
                SpecifiedTradeAllowance = new DSpecifiedTradeAllowance
                {
                    ChargeIndicator = "false",
                    ActualAmount = item.Discount.ToString(),
                    ReasonCode = "95",
                    Reason = "ส่วนลดจากราคา",
                },
                SpecifiedTradeSettlementMonetarySummation = new DSpecifiedTradeSettlementMonetarySummation
                {
                    TaxTotalAmount = itemVatAmount.ToString(),
                    NetLineTotalAmount = itemTotalAmount.ToString(),
                    NetIncludingTaxesLineTotalAmount = itemAmountIncVat.ToString()
                }
            };
            details.Add(detail);
        }


        // The header tax basis starts as the sum of line nets, before any header discount is
        // applied.
        decimal taxBasisTotalAmount = allTotalAmount;

        decimal taxTotalAmount;
        decimal subtotalToBePaid;
        decimal amountOfGrandTotal;
        // When prices include VAT, the tax is taken out of the summed nets at the single highest
        // item rate. The per-line VAT sums are not used.
        if (data.IncludedVAT) // รวม
        {
            // For example, nets summing to 107 at 0.07 give 107 × 0.07 / 1.07 = 7 tax, a subtotal
            // of 100 and a grand total of 107, before the header discount is taken off.
            taxTotalAmount = taxBasisTotalAmount * vatMul / (decimal.One + vatMul);
            subtotalToBePaid = taxBasisTotalAmount - taxTotalAmount;
            amountOfGrandTotal = taxBasisTotalAmount;
        }
        else
        {
            // VAT is added on top, as the sum of the lines' VAT. For example, a 7% line of 100 and
            // an exempt line of 100 give 7 tax and a grand total of 207. Only this branch subtracts
            // the header discount from the subtotal; both branches subtract it from the grand total
            // later.
            taxTotalAmount = allVatAmount;
            subtotalToBePaid = taxBasisTotalAmount - (data.DisCount?.Amount ?? decimal.Zero);
            amountOfGrandTotal = taxBasisTotalAmount + taxTotalAmount;
        }

        // BasisAmount and TaxBasisTotalAmount both carry the subtotal from the branch above, while
        // LineTotalAmount is the raw net sum. The grand total has the header discount subtracted
        // after the branch. So in the exclusive example, a header discount of 10 gives a subtotal
        // of 190 and a grand total of 197. The seller Id is the untrimmed SellerKey. Buyer
        // AddressLine2 joins subdistrict, district and province with spaces, and no buyer Postcode
        // is set.
        var header = new Header
        {
            ExchangedDocument = new HExchangedDocument
            {
                Id = data.DocumentNo,
                Name = "document_type_388",
                TypeCode = "388",
                IssueDateTime = data.IssueDateTime,
                CreationDateTime = data.CreatedDate,
            },
            SellerTradeParty = new HSellerTradeParty
            {
                Id = data.SellerKey,
                Name = companyProfile.CompanyName,
                TaxId = data.SellerKey + data.BranchCode,
                Postcode = companyProfile.PostCode,
                AddressLine1 = companyProfile.Address1,
                AddressLine2 = companyProfile.Address2,
                CountryId = companyProfile.CountryCode,
                CityName = companyProfile.DistrictCode,
                CitySubDivisionName = companyProfile.SubDistrictCode,
                CountrySubDivisionName = companyProfile.ProvinceCode,
                BuildingNumber = companyProfile.BuildingNumber
            },
            BuyerTradeParty = new HBuyerTradeParty
            {
                Id = data.DocumentNo,
                Name = data.BuyerDetail.CustomerName,
                TaxId = data.BuyerDetail.TaxID,
                AddressLine1 = data.BuyerDetail.Address,
                AddressLine2 = $"{data.BuyerDetail.SubDistrict} {data.BuyerDetail.District} {data.BuyerDetail.Province}",
                CountryId = "TH",
                CityName = data.BuyerDetail.District,
                CitySubDivisionName = data.BuyerDetail.SubDistrict,
                CountrySubDivisionName = data.BuyerDetail.Province,

                TaxIdSchemeId = data.BuyerDetail.CustomerType,
                PhoneNumber = data.Mobile
            },
            ApplicableTradeTax = new HApplicableTradeTax
            {
                CurrencyCode = "THB",
                TypeCode = "VAT",
                CalculatedRate = (vatMul * 100).ToString(),
                BasisAmount = subtotalToBePaid.ToString(),
                CalculatedAmount = taxTotalAmount.ToString(),
                IsIncludeVat = data.IncludedVAT,
            },
            SpecifiedTradeAllowance = new HSpecifiedTradeAllowance
            {
                ChargeIndicator = "false",
                ActualAmount = data.DisCount?.Amount.ToString() ?? "0",
                ReasonCode = "95",
                Reason = string.IsNullOrWhiteSpace(data.DisCount?.Description) 
                    ? "ส่วนลดจากราคา" 
                    : data.DisCount.Description,
            },
            SpecifiedTradeSettlementHeaderMonetarySummation = new HSpecifiedTradeSettlementHeaderMonetarySummation
            {
                OriginalInformationAmount = "0",
                DifferenceSalesInformationAmount = "0",
                LineTotalAmount = allTotalAmount.ToString(),
                TaxBasisTotalAmount = subtotalToBePaid.ToString(),
                TaxTotalAmount = taxTotalAmount.ToString(),
                GrandTotalAmount = (amountOfGrandTotal - (data.DisCount?.Amount ?? decimal.Zero)).ToString(),
            },
        };
        // No Remark is set on this document.
        return new DocumentOneHeader
        {
            DeliveryInfo = deliveryInfo,
            Header = header,
            Details = details,
        };
    }

    /// <summary>
    /// Runs generation again for each job task that jobTaskService returns for the DTO, with one
    /// generator call per template-token group in the job's logged request. IsSuccess is true once
    /// every job has been processed, even if some calls reported errors; those errors appear only
    /// in the joined ErrorMessage. Any exception stops the remaining jobs.
    /// </summary>
    public async Task<SendDataResponse> ReGenerateService(valdaRia.Domain.Core.Dtos.ReGenerateDocumentDto reGenerateDocument)
    {
        var response = new SendDataResponse();
        try
        {

            var subJobList = (await jobTaskService.GetJobTasksByCompanyCode(reGenerateDocument)).ToList();
            var listErrorMessages = new List<string>();
            foreach (var subJob in subJobList)
            {
                // The original request is found by the job's EtaxNo. Jobs with no log, or with
                // null or whitespace RawData, are skipped without adding a message.
                var inputData = await requestLogService.GetLogByEtaxNoAsync(subJob.EtaxNo);
                if (!string.IsNullOrWhiteSpace(inputData?.RawData))
                {
                    // RawData must deserialize to a DataImportModel with at least one delivery
                    // model. Otherwise the dereference or the [0] index below throws, and the
                    // catch ends the whole run.
                    var inputViewModel = JsonConvertNoNull.DeserializeObject<DataImportModel>(inputData.RawData);
                    // Delivery models with a null or empty token take the first model's token, so
                    // they are generated in the same group as it.
                    var templateToken = inputViewModel.DeliveryModels[0].DeliveryInfo.TemplateToken;
                    foreach (var it in inputViewModel.DeliveryModels.Where(it => string.IsNullOrEmpty(it.DeliveryInfo.TemplateToken)))
                    {
                        it.DeliveryInfo.TemplateToken = templateToken;
                    }
                    // GroupBy keeps the order in which tokens first appear. For example, tokens A,
                    // B, A give two calls, and the first call carries both A models.
                    List<IGrouping<string, DeliveryModel>> tokenGroups = inputViewModel.DeliveryModels.GroupBy(it => it.DeliveryInfo.TemplateToken).ToList();

                    foreach (var group in tokenGroups)
                    {
                        // Each group becomes its own import model and keeps the source DateCycle
                        // and InputFileName.
                        DataImportModel groupModel = new DataImportModel
                        {
                            DeliveryModels = group.ToList(),
                            DateCycle = inputViewModel.DateCycle,
                            InputFileName = inputViewModel.InputFileName
                        };
                        // Only the first delivery model of each group gets the job's eTaxNo, and
                        // only its first document gets the new creation time. The other models
                        // keep what the log held.
                        groupModel.DeliveryModels[0].eTaxNo = subJob.EtaxNo;
                        var document = groupModel.DeliveryModels?.FirstOrDefault()?.Documents?.FirstOrDefault();
                        if (document != null)
                        {
                            // The logged creation time is replaced by the job's DateCreated,
                            // formatted as date, literal T, then 24-hour time with no offset.
                            document.Header.ExchangedDocument.CreationDateTime = subJob.DateCreated.ToString("yyyy-MM-ddTHH:mm:ss");
                        }
                        // Each call is awaited before the next group starts, so groups and jobs
                        // are processed one at a time.
                        var result = await generatorService.ReGenerate(groupModel, false);
                        // A null error message is stored as an empty string. Groups without an
                        // error therefore still add separators, and the joined text can hold runs
                        // of spaces.
                        listErrorMessages.Add(result.ErrorMessage ?? "");
                    }

                }
            }

            response.IsSuccess = true;
            response.ErrorMessage = string.Join(" ", listErrorMessages);
        }
        catch (Exception ex)
        {
            // Messages gathered before the exception are dropped, and only the exception's own
            // message is returned.
            response.IsSuccess = false;
            response.ErrorMessage = ex.Message;
            return response;
        }

        return response;
    }
}
