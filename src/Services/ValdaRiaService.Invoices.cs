/*
 * Converts an invoice view model into an import model that holds exactly one document, made of
 * delivery settings, a header, line details and a remark. Each of the two public methods first
 * logs its input. It then derives the seller tax ID, loads the matching company profile and maps
 * the buyer, line items, discount and totals into nested header and detail objects. The two
 * methods differ only in their input type and in the document type code and name they write: "T02"
 * for the combined invoice and tax invoice, and "380" for the plain invoice. The repository lookup
 * is the only awaited step; the rest of the mapping is synchronous.
 */
using Exceptionless;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;

namespace valdaRia.Core.Generator.Services;

/// <summary>
/// Implementation of the IETaxGoService interface.
/// This class provides methods for generating tax invoices and receipts.
/// </summary>
public partial class ValdaRiaService : IETaxGoService
{    /// <summary>
    /// Asynchronously generates an invoice and tax invoice based on the provided data.
    /// </summary>
    /// <param name="data">The data used to generate the invoice and tax invoice.</param>
    /// <returns>A task representing the asynchronous operation, which resolves to a <see cref="DataImportModelOneHeader"/> object.</returns>
    public async Task<DataImportModelOneHeader> GenerateInvoiceAndTaxInvoiceAsync(InvoiceAndTaxInvoiceViewModel data)
    {
        // Submits an Info-level Exceptionless log with the whole input object attached before any
        // mapping runs, so the raw request is recorded even if a later step throws.
        ExceptionlessClient.Default.CreateLog("GenerateInvoiceAndTaxInvoiceAsync", Exceptionless.Logging.LogLevel.Info)
                   .SetMessage("Starting to Generate invoice and tax invoice.")
                   .AddObject(data, "Data")
                   .SetSource("GenerateInvoiceAndTaxInvoiceAsync")
                   .AddTags("GenerateInvoiceAndTaxInvoice")
                   .Submit();

        // The full seller tax number is the seller key followed by the branch code, and it goes
        // into the header's seller TaxId. string.Concat treats a null part as empty, so this value
        // is never null.
        var taxNumber = string.Concat(data.SellerKey, data.BranchCode);
        // Drops the last five characters, which assumes a five-character branch code at the end.
        // For example, key "1234567890123" plus branch "00000" gives "1234567890123". A combined
        // value shorter than five characters makes the range throw ArgumentOutOfRangeException.
        var SellerTaxId = taxNumber?[..^5];
        // Looks up the seller's company profile by the trimmed tax ID, scoped to the current
        // system user's company code. Its fields are later read directly, both for the delivery
        // company code and for every seller address field in the header.
        var company = await companyProfileRepository.GetCompanyProfileByTaxId(SellerTaxId, systemUser.CompanyCode);
        // Delivery settings: eDeliveryType "1" and SMS alerts off ("0"), with the buyer's email
        // and mobile as targets. A PDF password is generated from the buyer's tax ID and customer
        // type only when the company has IsSendPdfPassword set to true; otherwise the password is
        // an empty string.
        var deliInfo = new DeliveryInfo
        {
            EmailAddress1 = data.Email,
            SMSTelNo1 = data.Mobile,
            CompanyCode = company.CompanyCode,
            eDeliveryType = "1",
            IsAlertbySMS = "0",
            Password = company?.IsSendPdfPassword == true ? PasswordHelper.GeneratePassword(data.BuyerDetail.TaxID, data.BuyerDetail.CustomerType) : "",
            TemplateToken = data.TemplateToken,
            JobTaskRequestId = "",
        };

        // Add Detail Items
        List<Detail> detailItems = [];
        // Builds one Detail for each input item, in input order. An empty item list yields a
        // document with an empty Details list.
        foreach (var item in data.ItemProducts)
        {
            // Amounts are turned into strings with their default ToString formatting, because the
            // detail model carries every amount as text.
            var NetAmountPerUnit = item.PricePerItem.ToString();
            // The same line total string serves both as the line's tax basis amount and as its net
            // line total.
            var TotalAmount = item.TotalAmount.ToString();
            // The same VAT string serves both as the line's calculated tax and as its tax total
            // amount.
            var TotalVAT = item.TotalVATAmount.ToString();
            // The line's VAT rate comes from the item itself, unlike the header, which always
            // writes rate "7". Every line gets a non-charge allowance ("false") with reason code
            // "95" and the fixed default discount reason text. Its amount is item.Discount, even
            // when that amount is zero.
            detailItems.Add(new Detail
            {
                IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                {
                    LineId = item.Number,
                    Id = item.ProductCode,
                    Name = item.ProductName,
                    Description = item.Description ?? "",
                    ChargeAmount = NetAmountPerUnit,
                    BilledQuantity = item.Quantity.ToString(),
                    BilledQuantityUnit = item.UnitName
                },
                ApplicableTradeTax = new DApplicableTradeTax
                {
                    TypeCode = "VAT",
                    CalculatedRate = item.PercentVAT.ToString(),
                    BasisAmount = TotalAmount,
                    CalculatedAmount = TotalVAT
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
                    TaxTotalAmount = TotalVAT,
                    NetLineTotalAmount = TotalAmount,
                    NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString()
                }
            });
        }
        //Find Header Discount
        var headerDiscount = data.DisCount?.Amount.ToString() ?? "0";
        // With no discount object, the header allowance amount is "0". If the description is null,
        // empty or whitespace, the reason falls back to the same default text used on the lines,
        // so the reason is never blank.
        var headerDiscountReason = string.IsNullOrWhiteSpace(data.DisCount?.Description) ? "ส่วนลดจากราคา" : data.DisCount.Description;

        // Add Header
        var header = new Header
        {
            ExchangedDocument = new HExchangedDocument
            {
                Id = data.DocumentNo,
                Name = "document_type_T02",
                TypeCode = "T02",
                IssueDateTime = data.IssueDateTime,
                CreationDateTime = data.CreatedDate
            },
            SellerTradeParty = new HSellerTradeParty
            {
                Id = SellerTaxId,
                Name = company.CompanyName,
                TaxId = taxNumber,
                Postcode = company.PostCode,
                AddressLine1 = company.Address1,
                AddressLine2 = company.Address2,
                CountryId = company.CountryCode,
                CityName = company.DistrictCode,
                CitySubDivisionName = company.SubDistrictCode,
                CountrySubDivisionName = company.ProvinceCode,
                BuildingNumber = company.BuildingNumber
            },
            BuyerTradeParty = new HBuyerTradeParty
            {
                Id = data.DocumentNo,
                Name = data.BuyerDetail.CustomerName,
                TaxId = data.BuyerDetail.TaxID,
                Postcode = data.BuyerDetail.PostCode,
                AddressLine1 = data.BuyerDetail.Address?.Split(' ')[0],
                AddressLine2 = data.BuyerDetail.Address,
                CountryId = "TH", //Coutry TH Only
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
                BasisAmount = data.TotalItemAmount, // H0500 ยอดรวมที่คำนวณ vat 
                CalculatedAmount = data.TaxTotalAmount, //H0600 ภาษีมูลค่าเพิ่ม 
                IsIncludeVat = data.IncludedVAT, // ภาษีรวมใน
            },
            SpecifiedTradeAllowance = new HSpecifiedTradeAllowance
            {
                ChargeIndicator = "false",
                ActualAmount = headerDiscount,
                ReasonCode = "95",
                Reason = headerDiscountReason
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
                LineTotalAmount = data.TotalItemAmount,//Total
                TaxBasisTotalAmount = data.TaxBasisTotalAmount,//VAT
                TaxTotalAmount = data.TaxTotalAmount,//VAT
                GrandTotalAmount = data.GrandTotal
            }
        };

        // Create full document model
        var dataImport = new DataImportModelOneHeader
        {
            Documents = [
                new() {
                // In the header built above, the buyer party's Id is the document number, and its
                // country is always "TH". AddressLine1 keeps only the first space-separated token
                // of the buyer address, while AddressLine2 holds the full address. For example,
                // "99 Main Road" gives "99", and a null address leaves both lines null. The
                // referenced document and the trade charge are sent as empty strings.
                DeliveryInfo = deliInfo,
                Header = header,
                Details = detailItems,
                Remark = data.Remark ?? "",
            }
            ]
        };
        // The result holds a single document, which is why the model type is the one-header
        // variant.
        return dataImport;
    }    /// <summary>
    /// Asynchronously generates an invoice based on the provided data.
    /// </summary>
    /// <param name="data">The data used to generate the invoice.</param>
    /// <returns>A task representing the asynchronous operation, which resolves to a <see cref="DataImportModelOneHeader"/> object.</returns>
    public async Task<DataImportModelOneHeader> GenerateInvoiceAsync(InvoiceViewModel data)
    {
        // Same Info-level log as the combined method, tagged "GenerateInvoice" so the two flows
        // can be filtered apart.
        ExceptionlessClient.Default.CreateLog("GenerateInvoiceAsync", Exceptionless.Logging.LogLevel.Info)
                   .SetMessage("Starting to Generate Invoice.")
                   .AddObject(data, "Data")
                   .SetSource("GenerateInvoiceAsync")
                   .AddTags("GenerateInvoice")
                   .Submit();

        // Seller tax number and trimmed tax ID are derived exactly as in
        // GenerateInvoiceAndTaxInvoiceAsync, including the five-character branch suffix assumption
        // and the exception on short input.
        var taxNumber = string.Concat(data.SellerKey, data.BranchCode);
        var SellerTaxId = taxNumber?[..^5];
        // Company profile lookup, scoped by the system user's company code; the same profile feeds
        // the delivery company code and the seller party.
        var company = await companyProfileRepository.GetCompanyProfileByTaxId(SellerTaxId, systemUser.CompanyCode);
        // The password is generated only when the company requires password-protected PDFs;
        // otherwise it is an empty string.
        var deliInfo = new DeliveryInfo
        {
            EmailAddress1 = data.Email,
            SMSTelNo1 = data.Mobile,
            CompanyCode = company.CompanyCode,
            eDeliveryType = "1",
            IsAlertbySMS = "0",
            Password = company?.IsSendPdfPassword == true ? PasswordHelper.GeneratePassword(data.BuyerDetail.TaxID, data.BuyerDetail.CustomerType) : "",
            TemplateToken = data.TemplateToken,
            JobTaskRequestId = ""
        };
        // Add Detail Items
        List<Detail> detailItems = [];
        // One Detail for each item, in input order; no items gives an empty details list.
        foreach (var item in data.ItemProducts)
        {
            // The per-unit price, line total and VAT are each converted to a string once and then
            // reused in several fields below.
            var NetAmountPerUnit = item.PricePerItem.ToString();
            var TotalAmount = item.TotalAmount.ToString();
            var TotalVAT = item.TotalVATAmount.ToString();
            // The line mapping matches the combined method: the line's own VAT rate, and a
            // discount allowance with reason code "95" and the default reason text.
            detailItems.Add(new Detail
            {
                IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                {
                    LineId = item.Number,
                    Id = item.ProductCode,
                    Name = item.ProductName,
                    Description = item.Description ?? "",
                    ChargeAmount = NetAmountPerUnit,
                    BilledQuantity = item.Quantity.ToString(),
                    BilledQuantityUnit = item.UnitName
                },
                ApplicableTradeTax = new DApplicableTradeTax
                {
                    TypeCode = "VAT",
                    CalculatedRate = item.PercentVAT.ToString(),
                    BasisAmount = TotalAmount,
                    CalculatedAmount = TotalVAT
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
                    TaxTotalAmount = TotalVAT,
                    NetLineTotalAmount = TotalAmount,
                    NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString(),
                }
            });
        }
        //Find Header Discount
        var headerDiscount = data.DisCount?.Amount.ToString() ?? "0";
        // The discount amount defaults to "0" when no discount object is given. A blank
        // description falls back to the default reason text.
        var headerDiscountReason = string.IsNullOrWhiteSpace(data.DisCount?.Description) ? "ส่วนลดจากราคา" : data.DisCount.Description;

        // Add Header
        var header = new Header
        {
            ExchangedDocument = new HExchangedDocument
            {
                Id = data.DocumentNo,
                Name = "document_type_380",
                TypeCode = "380",
                IssueDateTime = data.IssueDateTime,
                CreationDateTime = data.CreatedDate
            },
            SellerTradeParty = new HSellerTradeParty
            {
                Id = SellerTaxId,
                Name = company.CompanyName,
                TaxId = taxNumber,
                Postcode = company.PostCode,
                AddressLine1 = company.Address1,
                AddressLine2 = company.Address2,
                CountryId = company.CountryCode,
                CityName = company.DistrictCode,
                CitySubDivisionName = company.SubDistrictCode,
                CountrySubDivisionName = company.ProvinceCode,
                BuildingNumber = company.BuildingNumber
            },
            BuyerTradeParty = new HBuyerTradeParty
            {
                Id = data.DocumentNo,
                Name = data.BuyerDetail.CustomerName,
                TaxId = data.BuyerDetail.TaxID,
                Postcode = data.BuyerDetail.PostCode,
                AddressLine1 = data.BuyerDetail.Address?.Split(' ')[0],
                AddressLine2 = data.BuyerDetail.Address,
                CountryId = "TH", //Coutry TH Only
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
                BasisAmount = data.TotalItemAmount, // H0500 ยอดรวมที่คำนวณ vat 
                CalculatedAmount = data.TaxTotalAmount, //H0600 ภาษีมูลค่าเพิ่ม 
                IsIncludeVat = data.IncludedVAT, // ภาษีรวมใน
            },
            SpecifiedTradeAllowance = new HSpecifiedTradeAllowance
            {
                ChargeIndicator = "false",
                ActualAmount = headerDiscount,
                ReasonCode = "95",
                Reason = headerDiscountReason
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
                LineTotalAmount = data.TotalItemAmount,//Total
                TaxBasisTotalAmount = data.TaxBasisTotalAmount,//VAT
                TaxTotalAmount = data.TaxTotalAmount,//VAT
                GrandTotalAmount = data.GrandTotal
            }
        };
        // Create full document model
        var dataImport = new DataImportModelOneHeader
        {
            Documents = [
            new()
                {
                // The header differs from the combined method only in its document type, "380"
                // with the name "document_type_380". The buyer mapping, the fixed "TH" country,
                // the fixed header VAT rate "7" and the zero original and difference amounts are
                // the same.
                DeliveryInfo = deliInfo,
                Header = header,
                Details = detailItems,
                Remark = data.Remark ?? "",
            }
            ]
        };
        // Returns a single-document import model, built in the same shape as the combined invoice
        // and tax invoice result.
        return dataImport;
    }
}
