/*
 * Turns incoming receipt and replacement tax invoice requests into an import model holding a
 * single document made of delivery settings, a header and line details. Both generators log the
 * request through Exceptionless. Each then derives the seller's tax ID by removing the last five
 * characters from the seller key plus branch code, and loads the company profile for that ID and
 * the current system user's company code. The receipt takes its lines and totals from the request
 * itself. The replacement invoice takes them from a stored job task record found by the referenced
 * document number, and uses the request only for document, buyer and delivery fields. Neither
 * method saves or sends the result; it is returned to the caller.
 */
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Models;
using Exceptionless;
using MediatR;

namespace valdaRia.Core.Generator.Services
{
    public partial class ValdaRiaService : IETaxGoService
    {
        /// <summary>
        /// Builds a receipt with type code T01 entirely from the request. Lines come from
        /// ItemProducts, and header totals are copied as given, with no recalculation and no check
        /// that the line sums match TotalItemAmount, TaxTotalAmount or GrandTotal.
        /// </summary>
        public async Task<DataImportModelOneHeader> GenerateReceiptAsync(ReceiptViewModel data)
        {
            // The whole request object, buyer details included, is attached to the log entry
            // before any lookup runs, so the entry is submitted even when a later step throws.
            ExceptionlessClient.Default.CreateLog("GenerateReceiptAsync", Exceptionless.Logging.LogLevel.Info)
                .SetMessage("Starting to Generate Receipt.")
                .AddObject(data, "Data")
                .SetSource("GenerateReceiptAsync")
                .AddTags(["GenerateReceipt"])
                .Submit();

            // The seller's full tax number is the seller key followed by the branch code; a null
            // part adds nothing to the concatenation. This combined string goes into the seller
            // party's TaxId, while the trimmed value below becomes the seller Id and the profile
            // lookup key.
            var companyTaxNumber = data.SellerKey + data.BranchCode;
            // Removes the last five characters, which leaves exactly the seller key when the
            // branch code is five characters long. For example, a 13-character key plus branch
            // 00001 gives an 18-character number and a 13-character taxId. A combined string
            // shorter than five characters makes Substring throw ArgumentOutOfRangeException.
            var taxId = companyTaxNumber.Substring(0, companyTaxNumber.Length - 5);

            // The profile is matched on the current system user's company code as well as the tax
            // ID, and its company code, name and address fields feed both the delivery settings
            // and the seller party. The PDF password is generated from the buyer's tax ID and
            // customer type only when the profile's IsSendPdfPassword is true; otherwise it is an
            // empty string.
            var companyProfile = await companyProfileRepository
                .GetCompanyProfileByTaxId(taxId, systemUser.CompanyCode);

            // delivery
            var deliveryInfo = new DeliveryInfo
            {
                EmailAddress1 = data.Email,
                SMSTelNo1 = data.Mobile,
                CompanyCode = companyProfile.CompanyCode,
                eDeliveryType = "1",
                IsAlertbySMS = "0",
                Password = companyProfile?.IsSendPdfPassword == true ?
                    PasswordHelper.GeneratePassword(data.BuyerDetail.TaxID, data.BuyerDetail.CustomerType) :
                    "",
                TemplateToken = data.TemplateToken,
                JobTaskRequestId = ""
            };

            // detail
            var details = new List<Detail>();

            // Produces one Detail per request item, in the same order, with LineId taken from the
            // item's Number rather than the loop position; an empty ItemProducts yields an empty
            // list.
            foreach (var item in data.ItemProducts)
            {
                var chargeAmount = item.PricePerItem.ToString();
                // Each converted amount is reused, so basisAmount fills both the tax BasisAmount
                // and NetLineTotalAmount, and each pair always carries identical text.
                var basisAmount = item.TotalAmount.ToString();
                // Likewise calculatedAmount fills both the line tax CalculatedAmount and the line
                // TaxTotalAmount.
                var calculatedAmount = item.TotalVATAmount.ToString();
                // The line tax rate comes from the item's PercentVAT and the allowance from the
                // item's Discount. The allowance is always marked with ChargeIndicator "false",
                // reason code 95 and the fixed discount text.
                details.Add(new Detail
                {
                    IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                    {
                        LineId = item.Number,
                        Id = item.ProductCode,
                        Name = item.ProductName,
                        Description = item.Description ?? "",
                        ChargeAmount = chargeAmount,
                        BilledQuantity = item.Quantity.ToString(),
                        BilledQuantityUnit = item.UnitName
                    },
                    ApplicableTradeTax = new DApplicableTradeTax
                    {
                        TypeCode = "VAT",
                        CalculatedRate = item.PercentVAT.ToString(),
                        BasisAmount = basisAmount,
                        CalculatedAmount = calculatedAmount,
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
                        TaxTotalAmount = calculatedAmount,
                        NetLineTotalAmount = basisAmount,
                        NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString()
                    }
                });
            }

            // header
            var actualAmount = data.DisCount?.Amount.ToString() ?? "0";
            // An empty or whitespace-only discount description falls back to the same standard
            // price-discount text used on item lines. This value fills
            // Reason; ReasonCode stays "95".
            var reason = string.IsNullOrWhiteSpace(data.DisCount?.Description) ? "ส่วนลดจากราคา" : data.DisCount.Description;

            // In the header the VAT rate is fixed at 7 whatever each item's PercentVAT is, and the
            // buyer Id repeats the document number. AddressLine1 holds only the text before the
            // first space of the buyer address, while AddressLine2 holds the whole address: "12/3
            // Main Road" gives "12/3" and "12/3 Main Road", and a null address gives null for
            // both. The discount amount is "0" when DisCount is null, and the referenced-document
            // and charge blocks are filled with empty strings.
            var header = new Header
            {
                ExchangedDocument = new HExchangedDocument
                {
                    Id = data.DocumentNo,
                    Name = "document_type_T01",
                    TypeCode = "T01",
                    IssueDateTime = data.IssueDateTime,
                    CreationDateTime = data.CreatedDate
                },
                SellerTradeParty = new HSellerTradeParty
                {
                    Id = taxId,
                    Name = companyProfile.CompanyName,
                    TaxId = companyTaxNumber,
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
                    ActualAmount = actualAmount,
                    ReasonCode = "95",
                    Reason = reason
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

            // The result always holds exactly one document, and a null remark becomes an empty
            // string.
            var res = new DataImportModelOneHeader
            {
                Documents =
                [
                    new()
                    {
                        DeliveryInfo = deliveryInfo,
                        Header = header,
                        Details = details,
                        Remark = data.Remark ?? ""
                    }
                ]
            };

            return res;
        }

        /// <summary>
        /// Builds a replacement tax invoice with type code 388 that reuses the lines and totals of
        /// a stored job task record. The request's Reason and ReasonCode become the document's
        /// Purpose and PurposeCode.
        /// </summary>
        public async Task<DataImportModelOneHeader> GenerateReplacedTaxInvoiceAsync(ReplacedTaxInvoiceViewModel data)
        {
            // Logs the full request, including its reference document, before the stored record is
            // looked up.
            ExceptionlessClient.Default.CreateLog("GenerateReplacedTaxInvoiceAsync", Exceptionless.Logging.LogLevel.Info)
                .SetMessage("Starting to Generate Replaced Tax Invoice.")
                .AddObject(data, "Data")
                .SetSource("GenerateReplacedTaxInvoiceAsync")
                .AddTags(["GenerateReplacedTaxInvoice"])
                .Submit();

            // The stored record is found by the referenced document number. If none exists, the
            // method still returns a document, but with no lines and with the header amounts,
            // reference fields and buyer TaxIdSchemeId left null.
            var jobTaskDetail = await jobTaskDetailRepository.GetByDocumentNoAsync(data.ReferenceDocument.ReferenceNo);

            var companyTaxNumber = data.SellerKey + data.BranchCode;
            // Uses the same derivation as for receipts: the seller key plus branch code, shortened
            // by five characters for the seller Id and the lookup key; fewer than five characters
            // throws.
            var taxId = companyTaxNumber.Substring(0, companyTaxNumber.Length - 5);
            // The delivery settings built from this profile follow the same rules as for receipts,
            // including the password depending on IsSendPdfPassword.
            var companyProfile = await companyProfileRepository
                .GetCompanyProfileByTaxId(taxId, systemUser.CompanyCode);

            // delivery
            var deliveryInfo = new DeliveryInfo
            {
                EmailAddress1 = data.Email,
                SMSTelNo1 = data.Mobile,
                CompanyCode = companyProfile.CompanyCode,
                eDeliveryType = "1",
                IsAlertbySMS = "0",
                Password = companyProfile?.IsSendPdfPassword == true ?
                    PasswordHelper.GeneratePassword(data.BuyerDetail.TaxID, data.BuyerDetail.CustomerType) :
                    "",
                TemplateToken = data.TemplateToken,
                JobTaskRequestId = ""
            };

            // detail
            var details = new List<Detail>();

            // Lines are copied field by field from the stored items as ready-made strings, so
            // nothing is reformatted or recalculated. A missing record or a null item collection
            // leaves the empty list created above.
            if (jobTaskDetail?.JobTaskDetailItems != null)
            {
                details = jobTaskDetail.JobTaskDetailItems.Select(item => new Detail
                {
                    IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                    {
                        LineId = item.LineId,
                        Id = item.Id,
                        Name = item.Name,
                        Description = item.Description ?? "",
                        ChargeAmount = item.ChargeAmount,
                        BilledQuantity = item.BilledQuantity,
                        BilledQuantityUnit = item.BilledQuantityUnit
                    },
                    ApplicableTradeTax = new DApplicableTradeTax
                    {
                        TypeCode = item.TypeCode,
                        CalculatedRate = item.CalculatedRate,
                        BasisAmount = item.BasisAmount,
                        CalculatedAmount = item.CalculatedAmount,
                    },
                    SpecifiedTradeAllowance = new DSpecifiedTradeAllowance
                    {
                        ChargeIndicator = item.ChargeIndicator,
                        ActualAmount = item.ActualAmount,
                        ReasonCode = item.ReasonCode,
                        Reason = item.Reason,
                    },
                    SpecifiedTradeSettlementMonetarySummation = new DSpecifiedTradeSettlementMonetarySummation
                    {
                        TaxTotalAmount = item.TaxTotalAmount,
                        NetLineTotalAmount = item.NetLineTotalAmount,
                        NetIncludingTaxesLineTotalAmount = item.NetIncludingTaxesLineTotalAmount
                    }
                }).ToList();
            }

            // header
            var priceAmount = jobTaskDetail?.Price.ToString();
            // Header amounts come from the stored record, not from the request. When there is no
            // record, each of these, like the price string above, is null rather than "0".
            var calculatedAmount = jobTaskDetail?.Vat.ToString();
            var grandTotalAmount = jobTaskDetail?.Total.ToString();
            var discountAmount = jobTaskDetail?.Discount.ToString();

            // The stored price fills the tax basis and the original, line and tax-basis totals
            // alike, while DifferenceSalesInformationAmount is fixed at "0". TaxIdSchemeId comes
            // from the stored record, whereas the password above uses the request's customer type.
            // The reference block points back at the stored document, and its date is formatted
            // with InvariantCulture as yyyy-MM-ddTHH:mm:ss. IsIncludeVat is true only when the
            // record exists and its IsVatIncluded is true. The charge block is a
            // default-constructed instance rather than the empty strings set for receipts.
            var header = new Header
            {
                ExchangedDocument = new HExchangedDocument
                {
                    Id = data.DocumentNo,
                    Name = "document_type_388",
                    TypeCode = "388",
                    IssueDateTime = data.IssueDateTime,
                    Purpose = data.Reason,
                    PurposeCode = data.ReasonCode,
                    CreationDateTime = data.CreatedDate,
                },
                SellerTradeParty = new HSellerTradeParty
                {
                    Id = taxId,
                    Name = companyProfile.CompanyName,
                    TaxId = companyTaxNumber,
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
                    TaxIdSchemeId = jobTaskDetail?.TaxIdSchemeId,
                    PhoneNumber = data.Mobile
                },
                AdditionalReferencedDocument = new HAdditionalReferencedDocument
                {
                    IssueAssignedId = jobTaskDetail?.DocumentNo,
                    IssueDateTime = jobTaskDetail?.DateDocument.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                    ReferenceTypeCode = jobTaskDetail?.DocumentType,
                },
                ApplicableTradeTax = new HApplicableTradeTax
                {
                    CurrencyCode = "THB",
                    TypeCode = "VAT",
                    CalculatedRate = "7",
                    BasisAmount = priceAmount,
                    CalculatedAmount = calculatedAmount,
                    IsIncludeVat = jobTaskDetail?.IsVatIncluded == true
                },
                SpecifiedTradeAllowance = new HSpecifiedTradeAllowance
                {
                    ChargeIndicator = "false",
                    ActualAmount = discountAmount,
                    ReasonCode = "95",
                    Reason = jobTaskDetail?.DiscountName
                },
                SpecifiedTradeCharge = new HSpecifiedTradeCharge(),
                SpecifiedTradeSettlementHeaderMonetarySummation = new HSpecifiedTradeSettlementHeaderMonetarySummation
                {
                    OriginalInformationAmount = priceAmount,
                    DifferenceSalesInformationAmount = "0",
                    LineTotalAmount = priceAmount,
                    TaxBasisTotalAmount = priceAmount,
                    TaxTotalAmount = calculatedAmount,
                    GrandTotalAmount = grandTotalAmount
                }
            };

            // As with receipts, exactly one document is returned, and a null remark is replaced by
            // an empty string.
            var res = new DataImportModelOneHeader
            {
                Documents =
                [
                    new()
                    {
                        DeliveryInfo = deliveryInfo,
                        Header = header,
                        Details = details,
                        Remark = data.Remark ?? ""
                    }
                ]
            };

            return res;
        }
    }
}
