/*
 * Turns view models into the import payload for two e-tax documents: an abbreviated tax invoice
 * (type T05) and a credit note (type 81). Both methods follow the same steps. They log the request
 * to Exceptionless, split SellerKey plus BranchCode into seller ids, and load the seller's company
 * profile through companyProfileRepository using systemUser.CompanyCode. They then build a
 * DeliveryInfo, one Detail per item and a Header, and wrap these in a DataImportModelOneHeader
 * holding exactly one document. The credit note adds buyer details, a referenced original
 * document, a purpose reason and an optional PDF password.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using Exceptionless;
using valdaRia.Core.Domain.Helpers;

namespace valdaRia.Core.Generator.Services;

public partial class ValdaRiaService : IETaxGoService
{
    /// <summary>
    /// Builds a one-document payload for an abbreviated tax invoice, which carries no real buyer
    /// identity. Seller data comes from the stored company profile, and line and total amounts come
    /// from the caller's view model.
    /// </summary>
    public async Task<DataImportModelOneHeader> GenerateAbbreviatedTaxInvoiceAsync(AbbreviatedTaxInvoiceViewModel data)
    {
        // Logs the whole view model at Info level before any processing, so the input is recorded
        // even if a later step throws.
        ExceptionlessClient.Default.CreateLog("GenerateAbbreviatedTaxInvoiceAsync", Exceptionless.Logging.LogLevel.Info)
        .SetMessage("Starting to Generate abbreviated and tax invoice.")
        .AddObject(data, "Data")
        .SetSource("GenerateAbbreviatedTaxInvoiceAsync")
        .AddTags("GenerateAbbreviatedTaxInvoice")
        .Submit();

        // taxId is the seller key with the branch code appended, and it goes into the seller's
        // TaxId. taxInfo drops the last five characters: with a 13-character key and branch
        // "00000", taxId has 18 characters and taxInfo is the 13-character key. If taxId is
        // shorter than five characters, Substring throws ArgumentOutOfRangeException.
        var taxId = data.SellerKey + data.BranchCode;
        var taxInfo = taxId.Substring(0, taxId.Length - 5);

        // The branch-less id is the profile lookup key, so every branch of the same seller
        // resolves to one company profile.
        var companyProfile = await companyProfileRepository.GetCompanyProfileByTaxId(taxInfo, systemUser.CompanyCode);

        // No email or SMS number is set and Password stays empty, so no PDF password is produced
        // for this document type.
        var deliveryInfo = new DeliveryInfo
        {
            CompanyCode = companyProfile.CompanyCode,
            eDeliveryType = "1",
            IsAlertbySMS = "0",
            Password = "",
            TemplateToken = data.TemplateToken,
            JobTaskRequestId = "",
        };
        // One Detail is added per item, in input order. An empty ItemProducts yields an empty
        // Details list rather than an error.
        List<Detail> details = new();
        foreach (var item in data.ItemProducts)
        {
            // Each amount is converted to a string once and reused. The tax block and the line
            // summation therefore carry the same TotalAmount and TotalVATAmount text.
            var PricePerItem = item.PricePerItem.ToString();
            var TotalAmount = item.TotalAmount.ToString();
            var TotalVATAmount = item.TotalVATAmount.ToString();

            // ChargeIndicator "false" marks the per-line discount as an allowance rather than a
            // charge, always under reason code 95 with a fixed Thai reason text.
            details.Add(new Detail
            {
                IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                {
                    LineId = item.Number,
                    Id = item.ProductCode,
                    Name = item.ProductName,
                    Description = item.Description ?? "",
                    ChargeAmount = PricePerItem,
                    BilledQuantity = item.Quantity.ToString(),
                    BilledQuantityUnit = item.UnitName,
                },
                ApplicableTradeTax = new DApplicableTradeTax
                {
                    TypeCode = "VAT",
                    CalculatedRate = item.PercentVAT.ToString(),
                    BasisAmount = TotalAmount,
                    CalculatedAmount = TotalVATAmount
                },
                SpecifiedTradeAllowance = new DSpecifiedTradeAllowance
                {
                    ChargeIndicator = "false",
                    ActualAmount = item.Discount.ToString(),
                    ReasonCode = "95",
                    Reason = "ส่วนลดจากราคา"
                },
                SpecifiedTradeSettlementMonetarySummation = new DSpecifiedTradeSettlementMonetarySummation
                {
                    TaxTotalAmount = TotalVATAmount,
                    NetLineTotalAmount = TotalAmount,
                    NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString()
                }
            });
        }

        // With no DisCount object the header allowance amount is "0". A null, empty or whitespace
        // description falls back to the fixed Thai reason.
        var DisCountAmount = data.DisCount?.Amount.ToString() ?? "0";
        var DisCountReason = !string.IsNullOrWhiteSpace(data.DisCount?.Description) ? data.DisCount.Description : "ส่วนลดจากราคา";

        // The header hard-codes document type T05. The buyer block holds only placeholders: the
        // document number as Id, a literal AddressLine2, country TH and scheme NIDN. The
        // referenced-document and charge blocks are empty strings. The header VAT rate is a fixed
        // "7" whatever the per-line PercentVAT values are. Original and difference amounts are "0"
        // because this document adjusts nothing.
        var header = new Header
        {
            ExchangedDocument = new HExchangedDocument
            {
                Id = data.DocumentNo,
                Name = "document_type_T05",
                TypeCode = "T05", //ใบกำกับภาษีอย่างย่อ
                PurposeCode = "",
                IssueDateTime = data.IssueDateTime,
                CreationDateTime = data.CreatedDate
            },
            SellerTradeParty = new HSellerTradeParty
            {
                Id = taxInfo,
                Name = companyProfile.CompanyName,
                TaxId = taxId,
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
                AddressLine2 = "undefined undefined undefined",
                CountryId = "TH",
                TaxIdSchemeId = "NIDN"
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
                IsIncludeVat = data.IncludedVAT
            },
            SpecifiedTradeAllowance = new HSpecifiedTradeAllowance
            {
                ChargeIndicator = "false",
                ActualAmount = DisCountAmount,
                ReasonCode = "95",
                Reason = DisCountReason
            },
            SpecifiedTradeCharge = new HSpecifiedTradeCharge
            {
                ChargeIndicator = "",
                ActualAmount = "",
                ReasonCode = "",
                Reason = ""
            },
            SpecifiedTradeSettlementHeaderMonetarySummation = new HSpecifiedTradeSettlementHeaderMonetarySummation
            {
                OriginalInformationAmount = "0",
                DifferenceSalesInformationAmount = "0",
                LineTotalAmount = data.TotalItemAmount,
                TaxBasisTotalAmount = data.TaxBasisTotalAmount,
                TaxTotalAmount = data.TaxTotalAmount,
                GrandTotalAmount = data.GrandTotal
            }
        };

        // The result always wraps exactly one DocumentOneHeader, and a null Remark becomes an
        // empty string.
        return new DataImportModelOneHeader
        {
            Documents = new List<DocumentOneHeader>
            {
                new DocumentOneHeader
                {
                    DeliveryInfo = deliveryInfo,
                    Header = header,
                    Details = details,
                    Remark = data.Remark ?? ""
                }
            }
        };
    }

    /// <summary>
    /// Builds a one-document payload for a credit note against an earlier document. It also carries
    /// buyer details, the referenced document and the reason for the credit, and data.BuyerDetail
    /// and data.ReferenceDocument are read without null checks.
    /// </summary>
    public async Task<DataImportModelOneHeader> GenerateCreditNoteAsync(CreditNoteViewModel data)
    {
        // Logs the full credit-note view model at Info level before any lookup or mapping.
        ExceptionlessClient.Default.CreateLog("GenerateCreditNoteAsync", Exceptionless.Logging.LogLevel.Info)
        .SetMessage("Starting to Generate Credit Note.")
        .AddObject(data, "Data")
        .SetSource("GenerateCreditNoteAsync")
        .AddTags("GenerateCreditNote")
        .Submit();

        // Uses the same seller-id derivation and profile lookup as the invoice: the last five
        // characters of SellerKey plus BranchCode are removed to form the lookup key.
        var taxId = data.SellerKey + data.BranchCode;
        var taxInfo = taxId.Substring(0, taxId.Length - 5);
        var companyProfile = await companyProfileRepository.GetCompanyProfileByTaxId(taxInfo, systemUser.CompanyCode);

        // Delivery goes to the buyer's email and mobile. A PDF password is generated from the
        // buyer's TaxID and CustomerType only when the profile's IsSendPdfPassword is true;
        // otherwise Password is empty.
        var deliveryInfo = new DeliveryInfo
        {
            EmailAddress1 = data.Email,
            SMSTelNo1 = data.Mobile,
            CompanyCode = companyProfile.CompanyCode,
            eDeliveryType = "1",
            IsAlertbySMS = "0",
            Password = companyProfile?.IsSendPdfPassword == true ? PasswordHelper.GeneratePassword(data.BuyerDetail.TaxID, data.BuyerDetail.CustomerType) : "",
            TemplateToken = data.TemplateToken,
            JobTaskRequestId = "",
        };

        // The line mapping matches the invoice's, except that the per-line allowance reason uses a
        // slightly different fixed Thai text.
        List<Detail> details = new();
        foreach (var item in data.ItemProducts)
        {
            var PricePerItem = item.PricePerItem.ToString();
            var TotalAmount = item.TotalAmount.ToString();
            var TotalVATAmount = item.TotalVATAmount.ToString();

            details.Add(new Detail
            {
                IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                {
                    LineId = item.Number,
                    Id = item.ProductCode,
                    Name = item.ProductName,
                    Description = item.Description ?? "",
                    ChargeAmount = PricePerItem,
                    BilledQuantity = item.Quantity.ToString(),
                    BilledQuantityUnit = item.UnitName,
                },
                ApplicableTradeTax = new DApplicableTradeTax
                {
                    TypeCode = "VAT",
                    CalculatedRate = item.PercentVAT.ToString(),
                    BasisAmount = TotalAmount,
                    CalculatedAmount = TotalVATAmount
                },
                SpecifiedTradeAllowance = new DSpecifiedTradeAllowance
                {
                    ChargeIndicator = "false",
                    ActualAmount = item.Discount.ToString(),
                    ReasonCode = "95",
                    Reason = "ส่วนลดจากราคาปกติ"
                },
                SpecifiedTradeSettlementMonetarySummation = new DSpecifiedTradeSettlementMonetarySummation
                {
                    TaxTotalAmount = TotalVATAmount,
                    NetLineTotalAmount = TotalAmount,
                    NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString()
                }
            });
        }

        // Unlike the invoice, only a null description falls back here, so an empty or whitespace
        // description is sent as it stands.
        var DisCountAmount = data.DisCount?.Amount.ToString() ?? "0";
        var DisCountReason = data.DisCount?.Description ?? "ส่วนลดจากราคา";

        // Type 81 is written with the caller's Reason and ReasonCode as Purpose and PurposeCode.
        // AddressLine1 is the first space-separated token of the buyer address, for example "99/1"
        // from "99/1 Moo 3 ...", and is null when Address is null. The buyer's CustomerType
        // becomes TaxIdSchemeId. The referenced document's number, date and code link the credit
        // to the original document. OriginalInformationAmount and DifferenceSalesInformationAmount
        // are taken directly from the view model and are not recomputed from the items.
        var header = new Header
        {
            ExchangedDocument = new HExchangedDocument
            {
                Id = data.DocumentNo,
                Name = "document_type_81",
                TypeCode = "81",
                IssueDateTime = data.IssueDateTime,
                Purpose = data?.Reason,
                PurposeCode = data.ReasonCode,
                CreationDateTime = data.CreatedDate
            },
            SellerTradeParty = new HSellerTradeParty
            {
                Id = taxInfo,
                Name = companyProfile.CompanyName,
                TaxId = taxId,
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
                PhoneNumber = data.Mobile
            },
            AdditionalReferencedDocument = new HAdditionalReferencedDocument
            {
                IssueAssignedId = data.ReferenceDocument.ReferenceNo,
                IssueDateTime = data.ReferenceDocument.IssueDateTime,
                ReferenceTypeCode = data.ReferenceDocument.ReferenceCode
            },
            ApplicableTradeTax = new HApplicableTradeTax
            {
                CurrencyCode = "THB",
                TypeCode = "VAT",
                CalculatedRate = "7",
                BasisAmount = data.TotalItemAmount,
                CalculatedAmount = data.TaxTotalAmount,
                IsIncludeVat = data.IncludedVAT
            },
            SpecifiedTradeAllowance = new HSpecifiedTradeAllowance
            {
                ChargeIndicator = "false",
                ActualAmount = DisCountAmount,
                ReasonCode = "95",
                Reason = DisCountReason
            },
            SpecifiedTradeCharge = new HSpecifiedTradeCharge
            {
                ChargeIndicator = "",
                ActualAmount = "",
                ReasonCode = "",
                Reason = ""
            },
            SpecifiedTradeSettlementHeaderMonetarySummation = new HSpecifiedTradeSettlementHeaderMonetarySummation
            {
                OriginalInformationAmount = data.OriginalAmount,//Original Creditnote amount
                DifferenceSalesInformationAmount = data.DifferenceAmount,//Creditnote amount
                LineTotalAmount = data.TotalItemAmount,//Amount new
                TaxBasisTotalAmount = data.TaxBasisTotalAmount,
                TaxTotalAmount = data.TaxTotalAmount,
                GrandTotalAmount = data.GrandTotal//Amount due net new
            }
        };

        // As with the invoice, exactly one document is returned, and a null Remark becomes an
        // empty string.
        return new DataImportModelOneHeader
        {
            Documents = new List<DocumentOneHeader>
            {
                new DocumentOneHeader
                {
                    DeliveryInfo = deliveryInfo,
                    Header = header,
                    Details = details,
                    Remark = data.Remark ?? ""
                }
            }
        };
    }
}
