/*
 * Builds the import model for two document kinds: a debit note, and a combined delivery order and
 * tax invoice. Each method logs its input and splits the seller key into a tax id and a full key.
 * It then loads the seller's company profile and maps the input into delivery settings, one detail
 * per item and a single header. The two methods follow the same steps and field mapping. They
 * differ in document type code, purpose fields, reference document and the original and difference
 * amounts. Neither method stores or sends the result; the caller receives a model holding exactly
 * one document.
 */
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using Exceptionless;
using Newtonsoft.Json;

namespace valdaRia.Core.Generator.Services;

public partial class ValdaRiaService : IETaxGoService
{
 /// <summary>
 /// Maps a debit note request into a one-document import model. It awaits only the company profile
 /// lookup; everything else is copied or derived from the input.
 /// </summary>
 public async Task<DataImportModelOneHeader> GenerateDebitNoteAsync(DebitNoteViewModel data)
    {
        // Writes an informational Exceptionless log with the whole input attached as "Data" before
        // any processing, so the request is recorded even if a later step throws.
        ExceptionlessClient.Default.CreateLog("GenerateDebitNoteAsync", Exceptionless.Logging.LogLevel.Info)
            .SetMessage("Starting to Generate DebitNote.")
            .AddObject(data, "Data")
            .SetSource("GenerateDebitNoteAsync")
            .AddTags("GenerateDebitNote")
            .Submit();

        // The key is the seller key followed by the branch code. It becomes the seller TaxId,
        // while the trimmed form below becomes the seller Id and the profile lookup value.
        string key = data.SellerKey + data.BranchCode;
        // Drops the last five characters. For example, SellerKey "1234567890123" plus BranchCode
        // "00000" gives an 18-character key and taxId "1234567890123". A branch code of another
        // length shifts that split, and a key shorter than five characters makes Substring throw
        // ArgumentOutOfRangeException.
        string taxId = key.Substring(0, key.Length - 5);

        // The profile is looked up by the trimmed tax id within the systemUser company code. Its
        // name and address fields fill the seller party below.
        var companyProfile = await companyProfileRepository.GetCompanyProfileByTaxId(taxId, systemUser.CompanyCode);

        // Delivery type and SMS alert are fixed codes. A PDF password is produced from the buyer's
        // TaxID and CustomerType only when the profile's IsSendPdfPassword is true; otherwise it
        // is an empty string.
        var itemDelivery = new DeliveryInfo
        {
            EmailAddress1 = data.Email,
            SMSTelNo1 = data.Mobile,
            CompanyCode = companyProfile.CompanyCode,
            eDeliveryType = "1",
            IsAlertbySMS = "0",
            Password = companyProfile?.IsSendPdfPassword == true
                ? PasswordHelper.GeneratePassword(data.BuyerDetail.TaxID, data.BuyerDetail.CustomerType)
                : "",
            TemplateToken = data.TemplateToken,
            JobTaskRequestId = ""
        };

        var details = new List<Detail>();
        // Adds one Detail per item, in input order. An empty item list gives an empty Details
        // list.
        foreach (var item in data.ItemProducts)
        {
            // These amounts are converted to strings once so the tax block and the summation block
            // of a line carry the same text.
            var pricePerItem = item.PricePerItem.ToString();
            var totalAmount = item.TotalAmount.ToString();
            var totalVatAmount = item.TotalVATAmount.ToString();

            // Within a line, BasisAmount equals NetLineTotalAmount and CalculatedAmount equals
            // TaxTotalAmount. The line allowance always has ChargeIndicator "false" and reason
            // code "95". A null item description becomes "".
            details.Add(new Detail
            {
                IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                {
                    LineId = item.Number,
                    Id = item.ProductCode,
                    Name = item.ProductName,
                    Description = item.Description ?? "",
                    ChargeAmount = pricePerItem,
                    BilledQuantity = item.Quantity.ToString(),
                    BilledQuantityUnit = item.UnitName
                },
                ApplicableTradeTax = new DApplicableTradeTax
                {
                    TypeCode = "VAT",
                    CalculatedRate = item.PercentVAT.ToString(),
                    BasisAmount = totalAmount,
                    CalculatedAmount = totalVatAmount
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
                    TaxTotalAmount = totalVatAmount,
                    NetLineTotalAmount = totalAmount,
                    NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString()
                }
            });
        }

        // With no DisCount object the header allowance amount is "0".
        string discountAmount = data.DisCount?.Amount.ToString() ?? "0";
        // Only a null description falls back to the default text. An empty or blank description is
        // passed through unchanged, unlike the whitespace check in the delivery order method.
        string reason = data.DisCount?.Description ?? "ส่วนลดจากราคา";

        // The header uses type code "80" and takes Purpose and PurposeCode from the request's
        // Reason fields. Seller Id is the trimmed tax id and seller TaxId is the full key. Buyer
        // Id reuses the document number. Buyer AddressLine1 is the first space-separated token of
        // the address and AddressLine2 is the whole address: "99 Main Road" gives "99" and "99
        // Main Road". The reference document must be present. The header VAT rate is fixed at "7"
        // whatever the line rates. The trade charge is all empty strings.
        var header = new Header
        {
            ExchangedDocument = new HExchangedDocument
            {
                Id = data.DocumentNo,
                Name = "document_type_80",
                TypeCode = "80",
                IssueDateTime = data.IssueDateTime,
                Purpose = data?.Reason,
                PurposeCode = data.ReasonCode,
                CreationDateTime = data.CreatedDate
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
                ActualAmount = discountAmount,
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
                OriginalInformationAmount = data.OriginalAmount,
                DifferenceSalesInformationAmount = data.DifferenceAmount,
                LineTotalAmount = data.TotalItemAmount,
                TaxBasisTotalAmount = data.TaxBasisTotalAmount,
                TaxTotalAmount = data.TaxTotalAmount,
                GrandTotalAmount = data.GrandTotal
            }
        };

        // Wraps the delivery settings, header and details into a single document. A null remark
        // becomes "".
        return new DataImportModelOneHeader
        {
            Documents =
            [
                new DocumentOneHeader
                {
                    DeliveryInfo = itemDelivery,
                    Header = header,
                    Details = details,
                    Remark = data.Remark ?? ""
                }
            ]
        };
    }

    /// <summary>
    /// Follows the same steps as the debit note method but uses type code "T04". It sets no purpose
    /// fields, leaves the reference document empty, and fixes the original and difference amounts
    /// at "0".
    /// </summary>
    public async Task<DataImportModelOneHeader> GenerateDeliveryOrderAndTaxInvoiceAsync(DeliveryOrderAndTaxInvoiceViewModel data)
    {
        // Logs the full input under "Data" before processing, as the debit note method does.
        ExceptionlessClient.Default.CreateLog("GenerateDeliveryOrderAndTaxInvoiceAsync", Exceptionless.Logging.LogLevel.Info)
            .SetMessage("Starting to Generate delivery order and tax invoice.")
            .AddObject(data, "Data")
            .SetSource("GenerateDeliveryOrderAndTaxInvoiceAsync")
            .AddTags("GenerateDeliveryOrderAndTaxInvoice")
            .Submit();

        // Same split as the debit note: the full key becomes the seller TaxId, and the key without
        // its last five characters becomes the seller Id and the lookup value.
        string key = data.SellerKey + data.BranchCode;
        string taxId = key.Substring(0, key.Length - 5);

        // The profile supplies the seller's name and address and the flag that decides whether a
        // PDF password is generated.
        var companyProfile = await companyProfileRepository.GetCompanyProfileByTaxId(taxId, systemUser.CompanyCode);

        // Uses the same fixed delivery codes and password rule as the debit note.
        var itemDelivery = new DeliveryInfo
        {
            EmailAddress1 = data.Email,
            SMSTelNo1 = data.Mobile,
            CompanyCode = companyProfile.CompanyCode,
            eDeliveryType = "1",
            IsAlertbySMS = "0",
            Password = companyProfile?.IsSendPdfPassword == true
                ? PasswordHelper.GeneratePassword(data.BuyerDetail.TaxID, data.BuyerDetail.CustomerType)
                : "",
            TemplateToken = data.TemplateToken,
            JobTaskRequestId = ""
        };

        var details = new List<Detail>();
        // One detail per item, in input order. Each line's allowance reason here is the same
        // default text the header uses.
        foreach (var item in data.ItemProducts)
        {
            // Converted once so each line's tax and summation blocks show identical amounts.
            var pricePerItem = item.PricePerItem.ToString();
            var totalAmount = item.TotalAmount.ToString();
            var totalVatAmount = item.TotalVATAmount.ToString();

            // BasisAmount equals NetLineTotalAmount and CalculatedAmount equals TaxTotalAmount.
            // Each line allowance carries ChargeIndicator "false" and reason code "95".
            details.Add(new Detail
            {
                IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
                {
                    LineId = item.Number,
                    Id = item.ProductCode,
                    Name = item.ProductName,
                    Description = item.Description ?? "",
                    ChargeAmount = pricePerItem,
                    BilledQuantity = item.Quantity.ToString(),
                    BilledQuantityUnit = item.UnitName
                },
                ApplicableTradeTax = new DApplicableTradeTax
                {
                    TypeCode = "VAT",
                    CalculatedRate = item.PercentVAT.ToString(),
                    BasisAmount = totalAmount,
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
                    NetLineTotalAmount = totalAmount,
                    NetIncludingTaxesLineTotalAmount = item.TotalNetAmount.ToString()
                }
            });
        }

        // A missing DisCount object gives an allowance amount of "0".
        string discountAmount = data.DisCount?.Amount.ToString() ?? "0";
        // A null, empty or whitespace-only description falls back to the default text. For
        // example, "  " becomes the default here, where the debit note would keep "  ".
        string reason = string.IsNullOrWhiteSpace(data.DisCount?.Description)
            ? "ส่วนลดจากราคา"
            : data.DisCount.Description;

        // The header uses type code "T04". Its seller and buyer mapping matches the debit note:
        // first address token on line one, full address on line two. The referenced-document
        // fields are empty strings and no reference data is read. Header VAT rate is fixed at "7".
        // Original and difference amounts are "0", while the other totals come from the request.
        var header = new Header
        {
            ExchangedDocument = new HExchangedDocument
            {
                Id = data.DocumentNo,
                Name = "document_type_T04",
                TypeCode = "T04",
                IssueDateTime = data.IssueDateTime,
                CreationDateTime = data.CreatedDate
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
                ActualAmount = discountAmount,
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

        // Returns a model holding exactly this one document. A null remark is replaced by "".
        return new DataImportModelOneHeader
        {
            Documents =
            [
                new DocumentOneHeader
                {
                    DeliveryInfo = itemDelivery,
                    Header = header,
                    Details = details,
                    Remark = data.Remark ?? ""
                }
            ]
        };
    }
}
