/*
 * Turns invoice data from several sources into the document-import model used for generation.
 * Worksheet rows become line details, and JSON payloads become one of two import model shapes.
 * D365 and FlowAccount invoices become a DataImportModel with one DeliveryModel per invoice, while
 * Shopee input is first indexed by order number and then handed to another overload. The Excel
 * path builds one DetailCalculateModel per row and passes that same instance to several builders,
 * one of which changes its VatRate, so their order matters. The integration paths look up the
 * seller profile, product and template token once; then, for each invoice, they look up the
 * buyer's postal code, map header and lines through AutoMapper, and patch the mapped document
 * afterwards.
 */
using AutoMapper;
using ClosedXML.Excel;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Domain.Core.Models;
using Newtonsoft.Json.Linq;

namespace valdaRia.Core.Generator.Services;

public partial class ConvertorService : IConvertorService
{
    /// <summary>
    /// Converts a collection of detail rows from a worksheet into a list of <see cref="Detail"/> objects for document generation.
    /// </summary>
    /// <param name="detailRows">A list of Excel rows representing the invoice item data.</param>
    /// <param name="headerRow">The header row of an Excel worksheet that defines the column names.</param>
    /// <param name="worksheetDiscountType">The worksheet used to map discount type names to reason codes.</param>
    /// <param name="excelMapping">Maps Excel column names to corresponding properties in the <see cref="Detail"/> model.</param>
    /// <returns>
    /// A list of <see cref="Detail"/> objects, where each entry corresponds to a row from the Excel file and contains
    /// item-level information and calculated tax, discount, and total values.
    /// </returns>
    public static List<Domain.ViewModels.Detail> CreateDetails(List<IXLRangeRow> detailRows, IXLRangeRow headerRow, IXLWorksheet worksheetDiscountType, ExcelMappingModel excelMapping)
    {
        List<Domain.ViewModels.Detail> items = [];

        // Name-to-code map read from the discount type worksheet. CreateDSpecifiedTradeAllowance
        // searches it by value to turn the configured reason code back into a name.
        Dictionary<string, string> discountType = GetDiscountTypeByWorkSheet(worksheetDiscountType);

        // VAT inclusion is read once from the header row and applied to every line. It is true
        // only when the mapped cell's text parses as a boolean and that boolean is true, so an
        // empty cell or text such as "yes" gives false.
        bool isIncludeVat = headerRow.Cell(excelMapping.DocumentIsVat).TryGetValue(out string documentIsVatStr)
            && bool.TryParse(documentIsVatStr, out bool documentIsVat)
            && documentIsVat;

        foreach (IXLRangeRow itemRow in detailRows)
        {
            // Each row gets a fresh map from position to cell text, so values never carry over
            // from one row to the next.
            Dictionary<int, string> detailValue = [];
            // Positions start at 1 and follow the order Cells() yields them; the positions given
            // in excelMapping are looked up against these keys.
            int i = 1;
            foreach (IXLCell cell in itemRow.Cells())
            {
                detailValue.Add(i, cell.GetValue<string>());
                i++;
            }

            // Missing mapped cells fall back to empty text, and the four numeric fields go through
            // ParseDecimal with 0 as its fallback argument. For example, a row with price 100,
            // quantity 2 and VAT 7 fills ItemsPrice 100, ItemsQuantity 2 and VatRate 7.
            DetailCalculateModel model = new()
            {
                IsIncludeVat = isIncludeVat,
                ItemsNumber = GetValueOrDefault(detailValue, excelMapping.ItemNo, string.Empty),
                Sku = GetValueOrDefault(detailValue, excelMapping.ItemCode, string.Empty),
                ItemsDescription = GetValueOrDefault(detailValue, excelMapping.ItemDescription, string.Empty),
                ItemsDescriptionNote = GetValueOrDefault(detailValue, excelMapping.ItemDescriptionNote, string.Empty),
                ItemsUnitName = GetValueOrDefault(detailValue, excelMapping.ItemUnitName, string.Empty),
                ItemsPrice = ParseDecimal(GetValueOrDefault(detailValue, excelMapping.ItemPrice, string.Empty), 0),
                ItemsQuantity = ParseDecimal(GetValueOrDefault(detailValue, excelMapping.ItemQty, string.Empty), 0),
                VatRate = ParseDecimal(GetValueOrDefault(detailValue, excelMapping.ItemVatPercentage, string.Empty), 0),
                Discount = ParseDecimal(GetValueOrDefault(detailValue, excelMapping.ItemDiscount, string.Empty), 0)
            };

            // Initializers run in written order. CreateDApplicableTradeTax clamps a negative
            // VatRate on the shared model before CreateDSpecifiedTradeSettlementMonetarySummation
            // reads it, so reordering these lines changes what the summation sees. The allowance
            // is built from the raw row, not from the model.
            var item = new Domain.ViewModels.Detail()
            {
                IncludedSupplyChainTradeLineItem = CreateDIncludedSupplyChainTradeLineItem(model),
                ApplicableTradeTax = CreateDApplicableTradeTax(model),
                SpecifiedTradeAllowance = CreateDSpecifiedTradeAllowance(detailValue, discountType, isIncludeVat, excelMapping),
                SpecifiedTradeSettlementMonetarySummation = CreateDSpecifiedTradeSettlementMonetarySummation(model),
            };

            items.Add(item);
        }

        return items;
    }

    public static DIncludedSupplyChainTradeLineItem CreateDIncludedSupplyChainTradeLineItem(DetailCalculateModel model)
    {
        // Price and quantity are written with the invariant culture, so 1234.5 becomes "1234.5"
        // with a dot and no grouping, whatever the server culture.
        return new()
        {
            LineId = model.ItemsNumber,
            Id = model.Sku,
            Name = model.ItemsDescription,
            Description = model.ItemsDescriptionNote,
            ChargeAmount = model.ItemsPrice.ToString(System.Globalization.CultureInfo.InvariantCulture),
            BilledQuantity = model.ItemsQuantity.ToString(System.Globalization.CultureInfo.InvariantCulture),
            BilledQuantityUnit = model.ItemsUnitName
        };
    }

    public static DApplicableTradeTax CreateDApplicableTradeTax(DetailCalculateModel model)
    {
        // A negative vat rate marks an exempt line: it is tagged FRE, then its rate is set to 0
        var typeCode = model.VatRate < 0 ? "FRE" : "VAT";
        // The clamp writes back to the shared model, so the summation built afterwards in
        // CreateDetails also sees 0 for an exempt line. With VatRate -1, the tax is tagged FRE and
        // CalculatedRate becomes "0".
        model.VatRate = model.VatRate < 0 ? 0 : model.VatRate;

        return new()
        {
            BasisAmount = RoundDecimal(model.SubTotalAfterDiscount).ToString(System.Globalization.CultureInfo.InvariantCulture),
            CalculatedRate = RoundDecimal(model.VatRate).ToString(System.Globalization.CultureInfo.InvariantCulture),
            CalculatedAmount = RoundDecimal(model.Vat).ToString(System.Globalization.CultureInfo.InvariantCulture),
            TypeCode = typeCode
        };
    }

    public static DSpecifiedTradeAllowance CreateDSpecifiedTradeAllowance(Dictionary<int, string> itemRow, Dictionary<string, string> discountType, bool isIncludeVat, ExcelMappingModel excelMapping)
    {
        DSpecifiedTradeAllowance allowance = new();

        // ActualAmount takes the raw cell text, so "10.50" stays "10.50" rather than being
        // reformatted; the parsed value only decides whether an allowance is written.
        string discountText = GetValueOrDefault(itemRow, excelMapping.ItemDiscount, string.Empty);
        decimal discount = ParseDecimal(discountText, 0);

        // A zero, negative or unparseable discount leaves the allowance with its default field
        // values.
        if (discount > 0)
        {
            allowance.ChargeIndicator = "false";
            allowance.ActualAmount = discountText;
            // The reason code comes from the mapping, not the row, so every discounted line in one
            // call gets the same code.
            allowance.ReasonCode = excelMapping.ReasonCode.ToString();
            // Reverse lookup of the name whose code equals ReasonCode. With no match,
            // FirstOrDefault yields the default pair and Reason is null; if several names share
            // the code, the first in the dictionary's enumeration order is taken.
            allowance.Reason = discountType.FirstOrDefault(o => o.Value == allowance.ReasonCode).Key;
        }

        return allowance;
    }

    public static DSpecifiedTradeSettlementMonetarySummation CreateDSpecifiedTradeSettlementMonetarySummation(DetailCalculateModel model)
    {
        return new()
        {
            TaxTotalAmount = RoundDecimal(model.Vat).ToString(System.Globalization.CultureInfo.InvariantCulture),
            NetLineTotalAmount = RoundDecimal(model.BasisBeforeVat).ToString(System.Globalization.CultureInfo.InvariantCulture),
            NetIncludingTaxesLineTotalAmount = RoundDecimal(model.TotalAmount).ToString(System.Globalization.CultureInfo.InvariantCulture),
        };
    }

    /// <summary>
    /// Converts a JSON representation of a data import model into a type that implements <see cref="IDataImportModel"/>.
    /// Determines whether to deserialize the data as a <see cref="DataImportModel"/> or
    /// <see cref="DataImportModelOneHeader"/> based on its internal structure.
    /// </summary>
    /// <param name="data">
    /// The JSON representation of the data to be converted.
    /// </param>
    /// <returns>
    /// An instance of a type that implements <see cref="IDataImportModel"/>, representing the deserialized data.
    /// </returns>
    public IDataImportModel ConvertDataImportModel(JObject data)
    {
        // Instance entry point that delegates to the static conversion, so both share the same key
        // handling and the same clearing of the input object.
        return ConvertToDataImportModel(data);
    }

    /// <summary>
    /// Converts a JSON representation of a data import model into a type that implements <see cref="IDataImportModel"/>.
    /// Determines whether to deserialize the data as a <see cref="DataImportModel"/> or
    /// <see cref="DataImportModelOneHeader"/> based on its internal structure.
    /// </summary>
    /// <param name="data">
    /// The JSON representation of the data to be converted.
    /// </param>
    /// <returns>
    /// An instance of a type that implements <see cref="IDataImportModel"/>, representing the deserialized data.
    /// </returns>
    public static IDataImportModel? ConvertToDataImportModel(JObject data)
    {
        // Handle null case
        if (data == null)
        {
            return null;
        }

        // Initialize result model
        IDataImportModel? dataModel = null;
        string prefixDocument = "Documents";
        string prefixHeader = "Header";
        string prefixDelivery = "DeliveryModels";
        // Each key is tried in the written casing and, if absent, in a lower-camel form. Only
        // these two casings are recognised, because the ContainsKey checks here are
        // case-sensitive.
        string prefixDalivery = "DaliveryModels";

        // Payloads wrapped in a RawData property are unwrapped first. All later key checks then
        // run against the inner object; a RawData that is no object gives no model, as null data
        // does.
        if (data.TryGetValue("RawData", StringComparison.OrdinalIgnoreCase, out var valueData))
        {
            data = valueData as JObject;
            if (data == null)
            {
                return null;
            }
        }

        // For example, a payload with "documents" but no "Documents" switches the prefix. If
        // neither exists, data["documents"] is null and the single-header branch is skipped.
        if (!data.ContainsKey(prefixDocument))
        {
            prefixDocument = "documents";
        }

        if (data[prefixDocument] is JArray { Count: > 0 } valueDocs)
        {
            // Check single header or multi header
            JToken? firstDocument = valueDocs[0];
            JObject? firstDocumentObj = firstDocument as JObject;
            if (firstDocumentObj is not null && !firstDocumentObj.ContainsKey(prefixHeader))
            {
                prefixHeader = "header";
            }

            // The shape is judged from the first document only. A Header that is not an array (an
            // object, null or missing) selects DataImportModelOneHeader.
            var firstDocumentHeaderObj = firstDocument?[prefixHeader];
            if (firstDocumentHeaderObj is not JArray)
            {
                // The result is returned here only when it has documents. Otherwise dataModel
                // stays set to this empty single-header instance, and the ??= below keeps it
                // instead of deserialising as DataImportModel.
                dataModel = data.ToObject<DataImportModelOneHeader>();
                if (dataModel is DataImportModelOneHeader dataSingleHeader
                    && dataSingleHeader.Documents?.Any() == true)
                {
                    // This early return leaves the input object intact, unlike the path below,
                    // which empties it.
                    return dataSingleHeader;
                }
            }
        }

        if (!data.ContainsKey(prefixDelivery))
        {
            prefixDelivery = "deliveryModels";
        }

        if (!data.ContainsKey(prefixDalivery))
        {
            prefixDalivery = "daliveryModels";
        }

        // When only the DaliveryModels spelling is present, its value is moved under the delivery
        // key and the old key removed. For example, {"daliveryModels":[...]} becomes
        // {"deliveryModels":[...]}.
        if (data[prefixDelivery] == null && data[prefixDalivery] != null)
        {
            data[prefixDelivery] = data[prefixDalivery];
            data.Remove(prefixDalivery);
        }

        dataModel ??= data.ToObject<DataImportModel>();
        // Clearing happens after ToObject has produced the model, but the caller's JObject, or the
        // inner RawData object, is left empty once this returns.
        data.RemoveAll();

        return dataModel;
    }

    private static decimal RoundDecimal(decimal value, int round = 2)
    {
        // Rounds to two places with midpoints away from zero: 2.345 gives 2.35 and -2.345 gives
        // -2.35, where the default banker's rounding would give 2.34.
        return decimal.Round(value, round, MidpointRounding.AwayFromZero);
    }

    public async Task<DataImportModel> ConvertStandardModel(D365IntegrationScenario scenario, List<D365SalesInvoices> invoices, CancellationToken cancellationToken)
    {
        // One DeliveryModel is added per accepted invoice, each carrying exactly one document.
        var model = new DataImportModel() { DeliveryModels = [] };
        var companyProfile = await companyProfileRepository.GetByCompanyCode(scenario.CompanyProfileCode);
        // Only the first profile for the company code is used as seller, and the same seller,
        // product and template token serve every invoice in the batch.
        var sellerProfile = companyProfile.FirstOrDefault();
        var product = await productRepository.GetProductByCompanyProfileCode(scenario.CompanyCode, sellerProfile.CompanyCode);
        var template = await templateTokenRepository.GetByProductCode(product.ProductCode);

        foreach (var inv in invoices)
        {
            // Without additional creation, invoices whose status differs from the scenario's are
            // skipped. With it, every invoice is kept and the differing ones get
            // AdditionalDocumentType.
            if (scenario.IsAdditionalCreate == false && scenario.InvoiceStatus != inv.Status)
            {
                continue;
            }

            var documentType = scenario.DocumentType;
            if (scenario.IsAdditionalCreate && scenario.InvoiceStatus != inv.Status)
            {
                documentType = scenario.AdditionalDocumentType;
            }

            // The postal-code lookup runs per invoice; a null result leaves the mapped buyer
            // address fields as AutoMapper set them.
            var address = await addressV2Repository.GetZipCodeByCodeAsync(inv.Customer.PostalCode, cancellationToken);
            // The SMS flag on the seller profile sets both eDeliveryType and IsAlertbySMS. The
            // password is cut from the customer's tax registration number, with a different
            // SliceString argument for customers of type Company.
            DeliveryModel delivery = new()
            {
                DeliveryInfo = new()
                {
                    EmailAddress1 = inv.Customer.Email,
                    SMSTelNo1 = inv.Customer.PhoneNumber,
                    TemplateToken = template.Token,
                    eDeliveryType = sellerProfile.IsSendSms == true ? "3" : "1",
                    IsAlertbySMS = sellerProfile.IsSendSms == true ? "1" : "0",
                    Password = inv.Customer.Type == "Company" ? inv.Customer.TaxRegistrationNumber.SliceString(13) : inv.Customer.TaxRegistrationNumber.SliceString(4)
                }
            };

            Document doc = new()
            {
                Header = new Header
                {
                    ExchangedDocument = mapper.Map<HExchangedDocument>(inv),
                    SellerTradeParty = mapper.Map<HSellerTradeParty>(sellerProfile),
                    BuyerTradeParty = mapper.Map<HBuyerTradeParty>(inv),
                    ApplicableTradeTax = mapper.Map<HApplicableTradeTax>(inv),
                    SpecifiedTradeAllowance = mapper.Map<HSpecifiedTradeAllowance>(inv),
                    SpecifiedTradeSettlementHeaderMonetarySummation = mapper.Map<HSpecifiedTradeSettlementHeaderMonetarySummation>(inv)
                },
                Details = inv.SalesInvoiceLines.Select(it => new Domain.ViewModels.Detail()
                {
                    IncludedSupplyChainTradeLineItem = mapper.Map<DIncludedSupplyChainTradeLineItem>(it),
                    ApplicableTradeTax = mapper.Map<DApplicableTradeTax>(it),
                    SpecifiedTradeAllowance = mapper.Map<DSpecifiedTradeAllowance>(it),
                    SpecifiedTradeSettlementMonetarySummation = mapper.Map<DSpecifiedTradeSettlementMonetarySummation>(it)
                }).ToList()
            };

            // The mapped ExchangedDocument's name and type code are overwritten with the chosen
            // document type; for example, type "INV" gives the name "document_type_INV".
            doc.Header.ExchangedDocument.Name = "document_type_" + documentType;
            doc.Header.ExchangedDocument.TypeCode = documentType;

            if (address != null)
            {
                // Codes rather than names are written here: subdistrict, district and province
                // codes taken from the lookup's navigation chain, with the country fixed to TH.
                doc.Header.BuyerTradeParty.CitySubDivisionName = address.SubDistrictCode;
                doc.Header.BuyerTradeParty.CityName = address.SubDistrictCodeNavigation.DistrictCode;
                doc.Header.BuyerTradeParty.CountrySubDivisionName = address.SubDistrictCodeNavigation.DistrictCodeNavigation.ProvinceCode;
                doc.Header.BuyerTradeParty.CountryId = "TH";
            }

            var buyerParty = doc.Header.BuyerTradeParty;
            // A 13-character TXID tax id gets five zeros appended, making 18 characters; ids of
            // any other length are left unchanged.
            if (buyerParty.TaxIdSchemeId == "TXID" && buyerParty.TaxId.Length == 13)
            {
                doc.Header.BuyerTradeParty.TaxId += "00000";
            }

            delivery.Documents.Add(doc);
            model.DeliveryModels.Add(delivery);
        }

        return model;
    }

    public async Task<DataImportModel?> ConvertStandardModel(FlowAccountIntegrationSetting setting, List<FlowAccountTaxInvoice> invoices, CancellationToken cancellationToken)
    {
        // The profile code must be exactly 11 characters, and any other length yields null. Its
        // first 7 characters serve as the company code for the product lookup.
        if (string.IsNullOrWhiteSpace(setting.CompanyProfileCode) || setting.CompanyProfileCode.Length != 11)
        {
            return null;
        }

        var companyCode = setting.CompanyProfileCode[..7];
        var model = new DataImportModel() { DeliveryModels = [] };
        var companyProfile = await companyProfileRepository.GetByCompanyCode(setting.CompanyProfileCode);
        var sellerProfile = companyProfile.FirstOrDefault();
        var product = await productRepository.GetProductByCompanyProfileCode(companyCode, sellerProfile.CompanyCode);
        var template = await templateTokenRepository.GetByProductCode(product.ProductCode);

        foreach (var inv in invoices)
        {
            var address = await addressV2Repository.GetZipCodeByCodeAsync(inv.ContactZipCode, cancellationToken);
            string? password = null;

            if (!string.IsNullOrWhiteSpace(inv.ContactTaxId))
            {
                // ContactGroup "3" takes the first 13 characters of the tax id, and any other
                // group takes the last 4; for example, "1234567890123" gives "0123" for a group
                // other than 3. A blank tax id leaves the password null.
                password = inv.ContactGroup == "3" ? inv.ContactTaxId[..13] : inv.ContactTaxId[^4..];
            }

            DeliveryModel delivery = new()
            {
                DeliveryInfo = new()
                {
                    EmailAddress1 = inv.ContactEmail,
                    SMSTelNo1 = inv.ContactNumber,
                    TemplateToken = template.Token,
                    eDeliveryType = sellerProfile.IsSendSms == true ? "3" : "1",
                    IsAlertbySMS = sellerProfile.IsSendSms == true ? "1" : "0",
                    Password = password
                }
            };

            // Runs before mapping so the mapper reads the recomputed values, and it changes the
            // caller's item objects in place. Total "100" with VatRate "7" sets TotalTax "7.00"
            // and GrandTotal "107.00", and a negative rate counts as 0. A VatRate that is not an
            // integer string, such as "7.5", or an unparseable Total leaves the item untouched.
            // Parsing and formatting both use the current culture.
            inv.Items.ForEach(static it =>
            {
                if (int.TryParse(it.VatRate, out int vatRate) && decimal.TryParse(it.Total, out decimal total))
                {
                    vatRate = vatRate < 0 ? 0 : vatRate;
                    var totalTax = (total * vatRate) / 100;
                    it.TotalTax = totalTax.ToString("0.00");
                    it.GrandTotal = (total + totalTax).ToString("0.00");
                }
            });

            Document document = new()
            {
                Header = new Header
                {
                    ExchangedDocument = mapper.Map<HExchangedDocument>(inv),
                    SellerTradeParty = mapper.Map<HSellerTradeParty>(sellerProfile),
                    BuyerTradeParty = mapper.Map<HBuyerTradeParty>(inv),
                    ApplicableTradeTax = mapper.Map<HApplicableTradeTax>(inv),
                    SpecifiedTradeAllowance = mapper.Map<HSpecifiedTradeAllowance>(inv),
                    SpecifiedTradeSettlementHeaderMonetarySummation = mapper.Map<HSpecifiedTradeSettlementHeaderMonetarySummation>(inv)
                },
                Details = inv.Items.Select(it => new Domain.ViewModels.Detail()
                {
                    IncludedSupplyChainTradeLineItem = mapper.Map<DIncludedSupplyChainTradeLineItem>(it),
                    ApplicableTradeTax = mapper.Map<DApplicableTradeTax>(it),
                    SpecifiedTradeAllowance = mapper.Map<DSpecifiedTradeAllowance>(it),
                    SpecifiedTradeSettlementMonetarySummation = mapper.Map<DSpecifiedTradeSettlementMonetarySummation>(it)
                }).ToList()
            };

            document.Header.ExchangedDocument.Name = "document_type_" + setting.DocumentType;
            document.Header.ExchangedDocument.TypeCode = setting.DocumentType;

            if (address != null)
            {
                // AddressLine2 joins the subdistrict, district and province names with the contact
                // zip code, separated by single spaces.
                document.Header.BuyerTradeParty.AddressLine2 = string.Join(" ", [
                    address.SubDistrictCodeNavigation.SubDistrictName,
                    address.SubDistrictCodeNavigation.DistrictCodeNavigation.DistrictName,
                    address.SubDistrictCodeNavigation.DistrictCodeNavigation.ProvinceCodeNavigation.ProvinceName,
                    inv.ContactZipCode
                ]);

                document.Header.BuyerTradeParty.CitySubDivisionName = address.SubDistrictCode;
                document.Header.BuyerTradeParty.CityName = address.SubDistrictCodeNavigation.DistrictCode;
                document.Header.BuyerTradeParty.CountrySubDivisionName = address.SubDistrictCodeNavigation.DistrictCodeNavigation.ProvinceCode;
                document.Header.BuyerTradeParty.CountryId = "TH";
            }

            var buyerParty = document.Header.BuyerTradeParty;
            // A blank AddressLine1 is replaced by "-", so the buyer's first address line is never
            // empty after this step.
            if (string.IsNullOrWhiteSpace(buyerParty.AddressLine1))
            {
                document.Header.BuyerTradeParty.AddressLine1 = "-";
            }

            if (buyerParty.TaxIdSchemeId == "TXID")
            {
                // For TXID buyers a branch suffix is appended: five zeros when ContactBranch
                // equals the literal compared here, otherwise the ContactBranch text itself. A
                // null ContactBranch appends nothing.
                document.Header.BuyerTradeParty.TaxId += inv.ContactBranch == "สำนักงานใหญ่" ? "00000" : inv.ContactBranch;
            }

            delivery.Documents.Add(document);
            model.DeliveryModels.Add(delivery);
        }

        return model;
    }

    public async Task<DataImportModel?> ConvertStandardModel(ShopeeIntegrationSetting setting, ShopeeGetOrderDetail orders, ShopeeGetBuyerInvoiceInfo? buyerInvoiceInfo, CancellationToken cancellationToken)
    {
        IDictionary<string, ShopeeBuyerInvoiceInfo>? invoiceInfos = null;

        // A null response, null list or empty list leaves invoiceInfos null for the conversion
        // below.
        if (buyerInvoiceInfo?.InvoiceInfoList is { Count: > 0 })
        {
            // Keys are order numbers compared case-insensitively. Entries with a blank or null
            // OrderSn are skipped, and a repeated OrderSn keeps the last entry.
            invoiceInfos = new Dictionary<string, ShopeeBuyerInvoiceInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var buyerInfo in buyerInvoiceInfo.InvoiceInfoList)
            {
                if (string.IsNullOrWhiteSpace(buyerInfo?.OrderSn))
                {
                    continue;
                }

                invoiceInfos[buyerInfo.OrderSn] = buyerInfo;
            }
        }

        // Hands the indexed buyer invoice data to the overload that takes the dictionary, passing
        // the setting and orders through unchanged.
        return await ConvertStandardModel(setting, orders, invoiceInfos, cancellationToken);
    }
}
