/*
 * Turns two kinds of receipt view models into a DataImportModelOneHeader payload that holds
 * exactly one DocumentOneHeader. Both methods follow the same path: log the input through
 * Exceptionless, split the seller key into a tax id, load the seller's company profile, build
 * delivery info, then one Detail per item product, then a Header, and finally wrap the three
 * together. They read the partial class's companyProfileRepository and systemUser fields, which
 * must be set before either method is called. The abbreviated variant writes type code T06 and a
 * fixed buyer block, while the full variant writes T03 and fills the buyer, email, phone and an
 * optional PDF password from the input.
 */
using Exceptionless;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.Models;
using valdaRia.Domain.Core.Models;
using FluentValidation;
using Newtonsoft.Json;
using System.Net.Http.Json;

namespace valdaRia.Core.Generator.Services
{
    public partial class ValdaRiaService : IETaxGoService
    {
        /// <summary>
        /// Builds the abbreviated receipt payload. Nothing here reads buyer details, email or
        /// mobile from the input, so the buyer and delivery blocks are made from fixed values plus
        /// the document number.
        /// </summary>
        public async Task<DataImportModelOneHeader> GenerateReceiptAbbreviatedTaxInvoiceAsync(ReceiptAbbreviatedTaxInvoiceViewModel data)
        {
            // Placeholder only: any exception in the try block is rethrown, so a caller never
            // receives this empty instance.
            var result = new DataImportModelOneHeader();
            // The log is submitted before the try block, so the attempt and the whole input view
            // model, attached under the key "Data", are recorded even when building the payload
            // fails.
            ExceptionlessClient.Default.CreateLog(nameof(GenerateReceiptAbbreviatedTaxInvoiceAsync), Exceptionless.Logging.LogLevel.Info)
                        .SetMessage("Starting to Generate receipt abbreviated and tax invoice.")
                        .AddObject(data, "Data")
                        .SetSource(nameof(GenerateReceiptAbbreviatedTaxInvoiceAsync))
                        .AddTags(nameof(GenerateReceiptAbbreviatedTaxInvoiceAsync))
                        .Submit();
            try
            {
                // The seller key and branch code are joined, and the last five characters are then
                // dropped to get the tax id. For example, "0105551234567" plus "00000" gives an
                // 18-character key and a taxId of "0105551234567". If the joined string is shorter
                // than five characters, Substring throws ArgumentOutOfRangeException.
                var keyTaxSeller = data.SellerKey + data.BranchCode;
                var taxId = keyTaxSeller.Substring(0, keyTaxSeller.Length - 5);

                // The profile lookup is scoped by the current systemUser's company code. The
                // profile supplies the seller name and address and the CompanyCode written into
                // the delivery info.
                var profile = await companyProfileRepository.GetCompanyProfileByTaxId(taxId, systemUser.CompanyCode);

                // The abbreviated variant sets no email or SMS target and always uses an empty PDF
                // password. Only the template token comes from the input.
                var deliveryInfo = new DeliveryInfo
                {
                    CompanyCode = profile.CompanyCode,
                    eDeliveryType = "1",
                    IsAlertbySMS = "0",
                    Password = "",
                    TemplateToken = data.TemplateToken,
                    JobTaskRequestId = ""
                };

                // One Detail is added per item product, in input order. A null ItemProducts throws
                // at the foreach. An empty list yields a document with no detail lines.
                var details = new List<Detail>();
                foreach (var item in data.ItemProducts)
                {
                    // Each amount is converted to a string once and reused, so BasisAmount always
                    // equals NetLineTotalAmount and CalculatedAmount always equals TaxTotalAmount
                    // within a line. LineId is taken from item.Number, not from the loop position.
                    var chargeAmount = item.PricePerItem.ToString();
                    var basisAmount = item.TotalAmount.ToString();
                    var totalVatAmount = item.TotalVATAmount.ToString();
                    // The line allowance always carries the fixed reason code and fixed Thai
                    // reason text, whatever discount the item has. Only ActualAmount varies.
                    var detail = new Detail
                    {
                        IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                        {
                            LineId = item.Number,
                            Id = item.ProductCode,
                            Name = item.ProductName,
                            Description = item.Description ?? "",
                            ChargeAmount = chargeAmount,
                            BilledQuantity = item.Quantity.ToString(),
                            BilledQuantityUnit = item.UnitName,
                        },
                        ApplicableTradeTax = new DApplicableTradeTax
                        {
                            TypeCode = "VAT",
                            CalculatedRate = item.PercentVAT.ToString(),
                            BasisAmount = basisAmount,
                            CalculatedAmount = totalVatAmount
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
                            TaxTotalAmount = totalVatAmount,
                            NetLineTotalAmount = basisAmount,
                            NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString()
                        }
                    };

                    details.Add(detail);
                }

                // With no DisCount object the header allowance amount becomes "0". Otherwise it is
                // the discount amount's string form.
                var discount = data.DisCount?.Amount.ToString() ?? "0";
                // A blank or missing description falls back to the same fixed Thai reason text
                // used on the lines. Because the IsNullOrWhiteSpace check runs first,
                // data.DisCount.Description is read only when DisCount is non-null.
                var discountReason = string.IsNullOrWhiteSpace(data.DisCount?.Description) ? "ส่วนลดจากราคา" : data.DisCount.Description;

                // Header totals are passed through from the input as given and are not recomputed
                // from the detail lines. The header VAT rate is the literal "7", independent of
                // each item's PercentVAT. The reference-document and trade-charge blocks are
                // filled with empty strings.
                var header = new Header
                {
                    ExchangedDocument = new HExchangedDocument
                    {
                        Id = data.DocumentNo,
                        Name = "document_type_T06",
                        TypeCode = "T06",
                        PurposeCode = "",
                        IssueDateTime = data.IssueDateTime,
                        CreationDateTime = data.CreatedDate,
                    },
                    SellerTradeParty = new HSellerTradeParty
                    {
                        Id = taxId,
                        Name = profile.CompanyName,
                        TaxId = keyTaxSeller,
                        Postcode = profile.PostCode,
                        AddressLine1 = profile.Address1,
                        AddressLine2 = profile.Address2,
                        CountryId = profile.CountryCode,
                        CityName = profile.DistrictCode,
                        CitySubDivisionName = profile.SubDistrictCode,
                        CountrySubDivisionName = profile.ProvinceCode,
                        BuildingNumber = profile.BuildingNumber
                    },
                    BuyerTradeParty = new HBuyerTradeParty
                    {
                        Id = data.DocumentNo,
                        AddressLine2 = "undefined undefined undefined",
                        CountryId = "TH",
                        TaxIdSchemeId = "NIDN",
                    },
                    AdditionalReferencedDocument = new HAdditionalReferencedDocument
                    {
                        IssueAssignedId = "",
                        IssueDateTime = "",
                        ReferenceTypeCode = ""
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
                        ActualAmount = discount,
                        ReasonCode = "95",
                        Reason = discountReason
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

                // The result wraps exactly one DocumentOneHeader that combines the delivery info,
                // header and details built above. A null remark becomes an empty string.
                result = new DataImportModelOneHeader()
                {
                    Documents = new List<DocumentOneHeader>()
                    {
                        new DocumentOneHeader()
                        {
                            DeliveryInfo = deliveryInfo,
                            Header = header,
                            Details = details,
                            Remark = data.Remark ?? ""
                        }
                    }
                };
            }
            catch (Exception e) { throw; }
            // Reached only when no exception was thrown, so the value returned is always the
            // populated payload from the try block.
            return result;
        }
        /// <summary>
        /// Builds the full receipt and tax invoice payload. It mirrors the abbreviated method step
        /// for step, but it also maps the buyer, the email and mobile, and an optional PDF
        /// password. It sets type code T03 and leaves PurposeCode unset. A null BuyerDetail throws
        /// a NullReferenceException while the buyer block is built.
        /// </summary>
        public async Task<DataImportModelOneHeader> GenerateReceiptAndTaxInvoiceAsync(ReceiptAndTaxInvoiceViewModel data)
        {
            var result = new DataImportModelOneHeader();
            ExceptionlessClient.Default.CreateLog(nameof(GenerateReceiptAndTaxInvoiceAsync), Exceptionless.Logging.LogLevel.Info)
                        .SetMessage("Starting to Generate receipt and tax invoice.")
                        .AddObject(data, "Data")
                        .SetSource(nameof(GenerateReceiptAndTaxInvoiceAsync))
                        .AddTags(nameof(GenerateReceiptAndTaxInvoiceAsync))
                        .Submit();
            try
            {
                // The tax id is split the same way as in the abbreviated variant: the last five
                // characters of SellerKey plus BranchCode are dropped. A combined length under
                // five throws ArgumentOutOfRangeException.
                var keyTaxSeller = data.SellerKey + data.BranchCode;
                var taxId = keyTaxSeller.Substring(0, keyTaxSeller.Length - 5);

                var profile = await companyProfileRepository.GetCompanyProfileByTaxId(taxId, systemUser.CompanyCode);

                // The delivery targets come from the input's Email and Mobile. When the profile's
                // IsSendPdfPassword is true, the password is generated by PasswordHelper from the
                // buyer's tax id and customer type. Otherwise it is an empty string.
                var deliveryInfo = new DeliveryInfo
                {
                    EmailAddress1 = data.Email,
                    SMSTelNo1 = data.Mobile,
                    CompanyCode = profile.CompanyCode,
                    eDeliveryType = "1",
                    IsAlertbySMS = "0",
                    Password = profile?.IsSendPdfPassword == true ? PasswordHelper.GeneratePassword(data.BuyerDetail.TaxID, data.BuyerDetail.CustomerType) : "",
                    TemplateToken = data.TemplateToken,
                    JobTaskRequestId = ""
                };

                var details = new List<Detail>();
                // The per-item mapping is identical to the abbreviated variant, so any change to
                // the line layout should be made in both methods to keep the two document types
                // consistent.
                foreach (var item in data.ItemProducts)
                {
                    var chargeAmount = item.PricePerItem.ToString();
                    var basisAmount = item.TotalAmount.ToString();
                    var totalVatAmount = item.TotalVATAmount.ToString();
                    var detail = new Detail
                    {
                        IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                        {
                            LineId = item.Number,
                            Id = item.ProductCode,
                            Name = item.ProductName,
                            Description = item.Description ?? "",
                            ChargeAmount = chargeAmount,
                            BilledQuantity = item.Quantity.ToString(),
                            BilledQuantityUnit = item.UnitName,
                        },
                        ApplicableTradeTax = new DApplicableTradeTax
                        {
                            TypeCode = "VAT",
                            CalculatedRate = item.PercentVAT.ToString(),
                            BasisAmount = basisAmount,
                            CalculatedAmount = totalVatAmount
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
                            TaxTotalAmount = totalVatAmount,
                            NetLineTotalAmount = basisAmount,
                            NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString()
                        }
                    };

                    details.Add(detail);
                }

                var discount = data.DisCount?.Amount.ToString() ?? "0";
                var discountReason = string.IsNullOrWhiteSpace(data.DisCount?.Description) ? "ส่วนลดจากราคา" : data.DisCount.Description;

                // In the buyer block, Id is the document number, not a buyer identifier, and
                // TaxIdSchemeId is the buyer's CustomerType. AddressLine2 keeps the full address,
                // and AddressLine1 is null when Address is null. The buyer's phone number reuses
                // the same Mobile value that is used for SMS delivery.
                var header = new Header
                {
                    ExchangedDocument = new HExchangedDocument
                    {
                        Id = data.DocumentNo,
                        Name = "document_type_T03",
                        TypeCode = "T03",
                        IssueDateTime = data.IssueDateTime,
                        CreationDateTime = data.CreatedDate,
                    },
                    SellerTradeParty = new HSellerTradeParty
                    {
                        Id = taxId,
                        Name = profile.CompanyName,
                        TaxId = keyTaxSeller,
                        Postcode = profile.PostCode,
                        AddressLine1 = profile.Address1,
                        AddressLine2 = profile.Address2,
                        CountryId = profile.CountryCode,
                        CityName = profile.DistrictCode,
                        CitySubDivisionName = profile.SubDistrictCode,
                        CountrySubDivisionName = profile.ProvinceCode,
                        BuildingNumber = profile.BuildingNumber,
                    },
                    BuyerTradeParty = new HBuyerTradeParty
                    {
                        Id = data.DocumentNo,
                        Name = data.BuyerDetail.CustomerName,
                        TaxId = data.BuyerDetail.TaxID,
                        Postcode = data.BuyerDetail.PostCode,
                        AddressLine1 = data.BuyerDetail.Address?.Split(' ')[0], // take only first word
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
                        IssueAssignedId = "",
                        IssueDateTime = "",
                        ReferenceTypeCode = ""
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
                        ActualAmount = discount,
                        ReasonCode = "95",
                        Reason = discountReason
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

                // The wrapping is the same as in the abbreviated variant: one document, with a
                // null remark replaced by an empty string.
                result = new DataImportModelOneHeader()
                {
                    Documents = new List<DocumentOneHeader>()
                    {
                        new DocumentOneHeader()
                        {
                            DeliveryInfo = deliveryInfo,
                            Header = header,
                            Details = details,
                            Remark = data.Remark ?? ""
                        }
                    }
                };
            }
            catch (Exception e) { throw; }
            // Exceptions are rethrown unchanged, so this line returns only a fully built payload.
            return result;
        }
    }
}
