/*
 * Reads an uploaded Excel workbook and builds a DataImportModel holding one tax-document header
 * and its delivery info. ConvertStandardModelFromXlsx opens the workbook and requires the import
 * sheet plus the document-type and discount-type sheets. For each header row it gathers the detail
 * rows, carries a seller party forward from row to row, and hands everything to CreateHeaderInfo.
 * A row is flattened into a dictionary from 1-based column number to text, and the Create*
 * builders read fields from it through column numbers held in optionsExcelMappingModel. Amounts
 * are parsed leniently to zero and written back as invariant-culture strings after RoundDecimal.
 */
using System.Globalization;
using System.Reflection;
using System.Text;
using ClosedXML.Excel;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Extensions;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;

namespace valdaRia.Core.Generator.Services;

public partial class ConvertorService : IConvertorService
{
    /// <summary>
    /// Uses reflection over every public property and rewrites string-typed ones in place, doubling
    /// each double quote (a"b becomes a""b) and turning null into an empty string. The same object
    /// is returned, so callers can chain it.
    /// </summary>
    private static T ReplaceAllDoubleQuote<T>(T data)
    {
        var properties = data.GetType().GetProperties();

        foreach (var p in properties)
        {
            // Nullable.GetUnderlyingType returns null for string, so the fallback to PropertyType
            // is what makes string properties match here.
            if ((Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType) == typeof(string))
            {
                var value = p.GetValue(data);

                if (value != null)
                {
                    p.SetValue(data, value.ToString().Replace("\"", "\"\""));
                }
                else
                {
                    p.SetValue(data, "");
                }
            }
        }

        return data;
    }

    public async Task<DataImportModel> ConvertStandardModelFromXlsx(IFormFile xlsx, string companyCode)
    {
        List<Header> standardModels = [];

        HSellerTradeParty? sellerModel = null;

        // A fresh GUID per call, used only as the delivery template token.
        var token = Guid.NewGuid().ToString();

        // FileInfo is used only for Name, which drops any directory part of the uploaded file name
        // before it goes to CreateHeaderInfo.
        var info = new FileInfo(xlsx.FileName);

        using var stream = xlsx.OpenReadStream();
        using var workbook = new XLWorkbook(stream);
        var worksheetAll = workbook.Worksheets;
        // First throws InvalidOperationException when the import sheet is missing, while the two
        // lookup sheets below fail with explicit messages instead.
        var worksheetDataImport = worksheetAll.First(worksheet => worksheet.Name == "ข้อมูลIMPORT");
        var worksheetDocumentType = workbook.Worksheets.FirstOrDefault(worksheet => worksheet.Name == "ประเภทเอกสาร");
        if (worksheetDocumentType == null)
        {
            throw new Exception("ไม่พบ WorkSheet ประเภทเอกสาร");
        }
        var worksheetDiscountType = workbook.Worksheets.FirstOrDefault(worksheet => worksheet.Name == "ประเภทของลดราคา");
        if (worksheetDiscountType == null)
        {
            throw new Exception("ไม่พบ WorkSheet ประเภทของลดราคา");
        }

        // Skip(1) drops the first used row as column titles, but rowCount still counts it, which
        // is why the loop below starts at 2.
        var rowsHeaders = worksheetDataImport.RangeUsed()?.RowsUsed()?.Skip(1);
        var rowCount = worksheetDataImport.RangeUsed()?.RowCount();
        if (rowsHeaders == null)
        {
            throw new Exception("ไม่พบข้อมูลในการ generate");
        }

        // With a used range of 5 rows (titles plus 4 data rows), headerRowNo runs 2, 3, 4 and 5.
        for (var headerRowNo = 2; headerRowNo <= rowCount.GetValueOrDefault(); headerRowNo++)
        {
            // Detail rows are the data rows whose first cell text equals the current header
            // number, so every row with "3" in column 1 is grouped under header number 3. A header
            // number with no such rows is skipped entirely.
            var rowDetails = worksheetDataImport.RangeUsed()?.RowsUsed()?.Skip(1).Where(x => x.Cell(1).Value.ToString() == headerRowNo.ToString()).ToList();
            if (rowDetails == null || !rowDetails.Any())
            {
                continue;
            }

            // headerRowNo 2 maps to index 0, the first data row. The index counts used rows, so
            // blank sheet rows shift which row is picked.
            var row = rowsHeaders.ToList()[headerRowNo - 2];

            // A new seller is built when this row has a seller tax ID or no seller exists yet. A
            // later row with a blank seller tax ID reuses the previous row's seller.
            if (!string.IsNullOrEmpty(row.Cell(optionsExcelMappingModel.SellerTaxId).GetValue<string>()) || sellerModel == null)
            {
                // Keys are 1-based cell positions, matching the column numbers in the mapping
                // options. Values are raw text, without the date reformatting that
                // CreateHeaderInfo applies.
                var sellerValue = row.Cells().Select((cell, index) => (Key: index + 1, Value: cell.GetValue<string>())).ToDictionary(o => o.Key, o => o.Value);
                sellerModel = await CreateHSellerTradeParty(sellerValue);
            }

            // Details are built before the header because CreateHeaderInfo may rewrite their
            // amounts for a header discount and then sums them into totals.
            Header header = await CreateHeaderInfo(CreateDetails(rowDetails, row, worksheetDiscountType, optionsExcelMappingModel), row, sellerModel, worksheetDocumentType, worksheetDiscountType, info.Name);
            standardModels.Add(header);
        }

        // Uses the first used row after row 1 of the DeliveryHeader sheet. First throws when that
        // sheet or that row is absent.
        var deliveryInfo = CreateDeliveryInfo(worksheetAll.First(worksheet => worksheet.Name == "DeliveryHeader").RangeUsed()
            .RowsUsed(o => o.RowNumber() > 1)
            .First(), token, optionsExcelMappingModel);

        // Only the first built header is returned. If no header was built, indexing the empty list
        // throws ArgumentOutOfRangeException.
        return new DataImportModel
        {
            Header = standardModels[0],
            DeliveryInfo = deliveryInfo,
        };
    }

    /// <summary>
    /// Flattens one row into a column-number dictionary the same way CreateHeaderInfo does, then
    /// copies the mapped email and mobile columns and sets a flag for each one that has a value.
    /// </summary>
    public static DeliveryInfo CreateDeliveryInfo(IXLRangeRow row, string token, ExcelMappingModel excelMapping)
    {
        var deliveryInfo = new DeliveryInfo();
        var deliveryValue = new Dictionary<int, string>();
        var i = 1;
        foreach (var cell in row.Cells())
        {
            // Date cells are read as text, reparsed with the current culture and rewritten as
            // yyyy-MM-ddTHH:mm:ss. If that parse fails, the raw text is kept instead.
            if (cell.DataType == XLDataType.DateTime && DateTime.TryParse(cell.GetValue<string>(), out var date))
            {
                var str = date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                deliveryValue.Add(i, str);
            }
            else
            {
                deliveryValue.Add(i, cell.GetValue<string>());
            }

            // i advances once per cell, so key n is the n-th cell returned by Cells().
            i++;
        }

        // This resolves to the framework's dictionary extension, not the private helper below, so
        // a missing column yields null.
        deliveryInfo.EmailAddress1 = deliveryValue.GetValueOrDefault(excelMapping.CustomerEmail);
        deliveryInfo.SMSTelNo1 = deliveryValue.GetValueOrDefault(excelMapping.CustomerMobileNo);

        deliveryInfo.TemplateToken = token;

        // The delivery-type and SMS flags stay at their defaults unless the matching contact value
        // is non-empty.
        if (!string.IsNullOrEmpty(deliveryInfo.EmailAddress1))
        {
            deliveryInfo.eDeliveryType = "1";
        }

        if (!string.IsNullOrEmpty(deliveryInfo.SMSTelNo1))
        {
            deliveryInfo.IsAlertbySMS = "1";
        }

        return deliveryInfo;
    }

    /// <summary>
    /// Builds the full header from one import row. Details may first be rewritten for a document
    /// discount, then their amounts are summed into a HeaderCalculateModel, which feeds the tax and
    /// monetary-summation builders.
    /// </summary>
    public async Task<Header> CreateHeaderInfo(List<Detail> rowDetails, IXLRangeRow row, HSellerTradeParty seller, IXLWorksheet worksheetDocumentType, IXLWorksheet worksheetDiscountType, string fileName)
    {
        Header header = new();
        // Document-type name to type-code map, read fresh from the sheet on each call.
        var documentTypes = GetDocumentTypeByWorkSheet(worksheetDocumentType);
        var headerValue = new Dictionary<int, string>();
        var i = 1;

        foreach (var cell in row.Cells())
        {
            if (cell.DataType == XLDataType.DateTime && DateTime.TryParse(cell.GetValue<string>(), out var date))
            {
                var str = date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                headerValue.Add(i, str);
            }
            else
            {
                headerValue.Add(i, cell.GetValue<string>());
            }

            i++;
        }

        // A missing or non-numeric discount column counts as 0, which skips the recalculation
        // below.
        var discount = ParseDecimalOrDefault(headerValue, this.optionsExcelMappingModel.DocumentDiscount);
        // bool.TryParse accepts only "true" or "false" (case-insensitive). Text such as "1" or "Y"
        // therefore means VAT is not included.
        var isIncludeVat = bool.TryParse(headerValue.GetValueOrDefault(this.optionsExcelMappingModel.DocumentIsVat), out var includeVat) && includeVat;

        // Details are changed in place before the sums below, so SubTotal and Vat already reflect
        // the discount.
        if (discount > 0 && rowDetails.Any())
        {
            RecalculateDetailsByHeaderDiscount(rowDetails, discount, isIncludeVat);
        }

        // Line amounts that fail to parse add 0 to SubTotal and Vat rather than failing the
        // header.
        var calculateModel = new HeaderCalculateModel()
        {
            ReferAmountTotal = ParseDecimalOrDefault(headerValue, this.optionsExcelMappingModel.ReferTotalAmount),
            Discount = discount,
            VatRate = (decimal)optionsExcelMappingModel.VatRate,
            SubTotal = rowDetails.Sum(o => ParseDecimal(o.ApplicableTradeTax.BasisAmount)),
            Vat = rowDetails.Sum(o => ParseDecimal(o.SpecifiedTradeSettlementMonetarySummation.TaxTotalAmount)),
            IsIncludeVat = isIncludeVat
        };

        // The builders all read the same headerValue dictionary. AdditionalReferencedDocument may
        // still be replaced further down.
        header.ExchangedDocument = CreateHExchangedDocument(headerValue, documentTypes, this.optionsExcelMappingModel);
        header.SellerTradeParty = seller;
        header.BuyerTradeParty = await this.CreateHBuyerTradeParty(headerValue);
        header.AdditionalReferencedDocument = CreateHAdditionalReferencedDocument(headerValue, this.optionsExcelMappingModel);
        header.ApplicableTradeTax = CreateHApplicableTradeTax(calculateModel);
        header.SpecifiedTradeAllowance = CreateHSpecifiedTradeAllowance(headerValue, worksheetDiscountType, this.optionsExcelMappingModel);
        header.SpecifiedTradeSettlementHeaderMonetarySummation = CreateHSpecifiedTradeSettlementHeaderMonetarySummation(calculateModel);

        // When the refer-type column has text, the reference document is rebuilt from the
        // reference number, date and type columns.
        headerValue.TryGetValue(optionsExcelMappingModel.ReferType, out var referTypeCode);
        if (!string.IsNullOrEmpty(referTypeCode))
        {
            headerValue.TryGetValue(optionsExcelMappingModel.ReferNo, out var issueAssignedId);
            headerValue.TryGetValue(optionsExcelMappingModel.ReferDate, out var issueDateTime);
            headerValue.TryGetValue(optionsExcelMappingModel.ReferTotalAmount, out var originalInformationAmount);
            headerValue.TryGetValue(optionsExcelMappingModel.ReferReasonCode, out var referReasonCode);

            header.AdditionalReferencedDocument = new HAdditionalReferencedDocument
            {
                IssueAssignedId = issueAssignedId,
                IssueDateTime = issueDateTime,
                ReferenceTypeCode = referTypeCode,
            };
        }

        return header;
    }

    /// <summary>
    /// Spreads a document discount evenly across the lines and lowers each line's tax. With
    /// discount 300 over 3 lines at rate 7 and VAT excluded: 100 per line, tax cut 7, a line tax of
    /// 70 becomes 63, net stays, and gross becomes net + 63. With VAT included: 100 × 100 / 107 ≈
    /// 93.458 before tax, tax cut ≈ 6.542, tax 70 becomes ≈ 63.458, gross stays, and net becomes
    /// gross − 63.458.
    /// </summary>
    private static void RecalculateDetailsByHeaderDiscount(List<Detail> details, decimal discount, bool isIncludeVat)
    {
        // The caller runs this only when the list is non-empty. A count of zero would make decimal
        // division throw DivideByZeroException.
        var discountPerLine = discount / details.Count();

        foreach (var detail in details)
        {
            // The rate is a percentage such as "7". An unparseable rate becomes 0, which leaves
            // the tax unchanged.
            var vatRate = ParseDecimal(detail.ApplicableTradeTax.CalculatedRate);
            var taxTotalAmount = ParseDecimal(detail.SpecifiedTradeSettlementMonetarySummation.TaxTotalAmount);
            var netLineTotalAmount = ParseDecimal(detail.SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount);
            var netIncludingTaxesLineTotalAmount = ParseDecimal(detail.SpecifiedTradeSettlementMonetarySummation.NetIncludingTaxesLineTotalAmount);

            // When VAT is included, the per-line discount already contains VAT, so the VAT share
            // is removed before the tax reduction is taken.
            var totalPriceBeforeTax = (isIncludeVat ? discountPerLine * 100 / (100 + vatRate) : discountPerLine);
            var newTax = (totalPriceBeforeTax * vatRate) / 100;
            var newTaxTotalAmount = taxTotalAmount - newTax;
            var newNetLineTotalAmount = default(decimal);
            var newNetIncludingTaxesLineTotalAmount = default(decimal);

            if (isIncludeVat)
            {
                newNetLineTotalAmount = netIncludingTaxesLineTotalAmount - newTaxTotalAmount;
                newNetIncludingTaxesLineTotalAmount = netIncludingTaxesLineTotalAmount;
            }
            else
            {
                newNetLineTotalAmount = netLineTotalAmount;
                newNetIncludingTaxesLineTotalAmount = netLineTotalAmount + newTaxTotalAmount;
            }

            // Negative results are clamped to 0 before rounding. CalculatedAmount and
            // TaxTotalAmount always receive the same value.
            detail.ApplicableTradeTax.CalculatedAmount = RoundDecimal(newTaxTotalAmount > 0 ? newTaxTotalAmount : 0).ToString(CultureInfo.InvariantCulture);
            detail.SpecifiedTradeSettlementMonetarySummation.TaxTotalAmount = RoundDecimal(newTaxTotalAmount > 0 ? newTaxTotalAmount : 0).ToString(CultureInfo.InvariantCulture);
            detail.SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount = RoundDecimal(newNetLineTotalAmount > 0 ? newNetLineTotalAmount : 0).ToString(CultureInfo.InvariantCulture);
            detail.SpecifiedTradeSettlementMonetarySummation.NetIncludingTaxesLineTotalAmount = RoundDecimal(newNetIncludingTaxesLineTotalAmount > 0 ? newNetIncludingTaxesLineTotalAmount : 0).ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Maps column 3 text to column 1 text for every used row, the first row included. Duplicate
    /// column-3 text makes Add throw ArgumentException.
    /// </summary>
    public static Dictionary<string, string> GetDocumentTypeByWorkSheet(IXLWorksheet worksheetDocumentType)
    {
        var returnResult = new Dictionary<string, string>();
        foreach (var row in worksheetDocumentType.RangeUsed()?.RowsUsed())
        {
            returnResult.Add(row.Cell(3).GetValue<string>(), row.Cell(1).GetValue<string>());
        }

        return returnResult;
    }

    /// <summary>
    /// Maps discount-type name (column 2) to code (column 1). CreateHSpecifiedTradeAllowance
    /// searches it by value to find the name for a code.
    /// </summary>
    public static Dictionary<string, string> GetDiscountTypeByWorkSheet(IXLWorksheet worksheetDiscountType)
    {
        var returnResult = new Dictionary<string, string>();
        foreach (var row in worksheetDiscountType.RangeUsed()?.RowsUsed())
        {
            returnResult.Add(row.Cell(2).GetValue<string>(), row.Cell(1).GetValue<string>());
        }

        return returnResult;
    }

    /// <summary>
    /// Skips the first used row and numbers the rest from 2, so keys match sheet row numbers only
    /// while there are no blank rows. Each value is the column 2 text.
    /// </summary>
    public static Dictionary<int, string> GetSellerByWorkSheet(IXLWorksheet worksheetSeller)
    {
        var rows = worksheetSeller.RangeUsed()?.RowsUsed()?.Skip(1);

        var returnResult = new Dictionary<int, string>();
        var i = 2;
        foreach (var row in rows)
        {
            returnResult.Add(i, row.Cell(2).GetValue<string>());
            i++;
        }

        return returnResult;
    }

    public static HExchangedDocument CreateHExchangedDocument(Dictionary<int, string> headerValue, Dictionary<string, string> documentTypeValue, ExcelMappingModel excelMapping)
    {
        HExchangedDocument model = new();

        headerValue.TryGetValue(excelMapping.DocumentType, out var documentTypeName);
        headerValue.TryGetValue(excelMapping.DocumentNo, out var documentNo);
        headerValue.TryGetValue(excelMapping.DocumentDate, out var documentDate);
        headerValue.TryGetValue(excelMapping.DocumentLanguage, out var documentLanguage);
        // PurposeCode is set only for referencing documents, meaning the refer-type column holds
        // non-whitespace text.
        var isRefer = headerValue.TryGetValue(excelMapping.ReferType, out var referTypeCode) && !string.IsNullOrWhiteSpace(referTypeCode);
        if (isRefer)
        {
            headerValue.TryGetValue(excelMapping.ReferReasonCode, out var referReasonCode);
            model.PurposeCode = referReasonCode;
        }

        // A missing document-type column leaves documentTypeName null, and TryGetValue with a null
        // key throws ArgumentNullException. An unknown name leaves TypeCode null.
        documentTypeValue.TryGetValue(documentTypeName, out var typeCode);

        model.Id = documentNo;
        model.Name = documentTypeName;
        model.TypeCode = typeCode;
        model.IssueDateTime = documentDate;
        model.CreationDateTime = documentDate;
        // Only the exact text "EN" selects en-GB. Blank, lowercase or any other text gives th-TH.
        model.LanguageCode = documentLanguage == "EN" ? "en-GB" : "th-TH";

        return model;
    }

    /// <summary>
    /// Keys each profile by tax ID concatenated with branch code, the same form that TaxId takes.
    /// Two profiles with the same pair make ToDictionary throw.
    /// </summary>
    private Dictionary<string, HSellerTradeParty> CreateHSellerTradeParty(List<CompanyProfileViewModel> companyProfiles)
    {
        return companyProfiles.ToDictionary(
                    c => c.TaxId + c.BranchCode,
                    c => new HSellerTradeParty
                    {
                        Id = c.TaxId,
                        Name = c.CompanyName,
                        TaxId = c.TaxId + c.BranchCode,
                        Postcode = c.PostCode,
                        BuildingName = c.BuildingName,
                        AddressLine1 = c.Address,
                        AddressLine2 = c.Address2,
                        CountrySubDivisionName = c.ProvinceCode,
                        CityName = c.DistrictCode,
                        CitySubDivisionName = c.SubDistrictCode,
                        CountryId = c.CountryCode,
                        BuildingNumber = c.BuildingNumber,
                    },
                    StringComparer.InvariantCulture);
    }

    /// <summary>
    /// Reads seller fields through the mapping's column numbers. Missing columns stay null, and the
    /// location names are replaced by codes through the repositories.
    /// </summary>
    public async Task<HSellerTradeParty> CreateHSellerTradeParty(Dictionary<int, string> sellerValue)
    {
        var returnResult = new HSellerTradeParty();

        sellerValue.TryGetValue(optionsExcelMappingModel.SellerTaxId, out var taxId);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerName, out var name);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerBranchNo, out var branchNo);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerBuildingNumber, out var buildingNumber);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerBuildingName, out var buildingName);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerAddressLine1, out var addressLine1);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerAddressLine2, out var addressLine2);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerStreetName, out var streetName);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerPostcode, out var postcode);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerSubDistrict, out var subDistrict);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerDistrict, out var district);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerProvince, out var province);
        sellerValue.TryGetValue(optionsExcelMappingModel.SellerCountry, out var countryId);

        returnResult.Id = taxId;
        returnResult.Name = name;
        // TaxId is tax ID and branch number joined as text. Concatenating two nulls gives an empty
        // string, not null.
        returnResult.TaxId = taxId + branchNo;
        returnResult.Postcode = postcode;
        returnResult.BuildingName = buildingName;
        returnResult.AddressLine1 = addressLine1;
        returnResult.AddressLine2 = addressLine2;
        returnResult.StreetName = streetName;

        // For the seller, each lookup uses the code from the one before it. As on the buyer path
        // below, an unmatched name leaves that code and every code below it null.
        var provinceModel = await this.provinceRepository.GetProvinceByName(province);
        var districtModel = provinceModel != null ? await this.districtRepository.GetDistrictByName(provinceModel.ProvinceCode, district) : null;
        var subDistrictModel = districtModel != null ? await this.subDistrictRepository.GetSubDistrictByName(districtModel.DistrictCode, subDistrict) : null;

        returnResult.CountrySubDivisionName = provinceModel?.ProvinceCode;
        returnResult.CityName = districtModel?.DistrictCode;
        returnResult.CitySubDivisionName = subDistrictModel?.SubDistrictCode;
        // An empty country column falls back to "TH". The buyer path below applies the same
        // default.
        returnResult.CountryId = string.IsNullOrEmpty(countryId) ? "TH" : countryId;
        returnResult.BuildingNumber = buildingNumber;

        return returnResult;
    }

    /// <summary>
    /// Reads buyer fields through the mapping's column numbers, joins address parts into two lines,
    /// and resolves the province, district and sub-district names to codes the same way the seller
    /// path does.
    /// </summary>
    public async Task<HBuyerTradeParty> CreateHBuyerTradeParty(Dictionary<int, string> headerValue)
    {
        var returnResult = new HBuyerTradeParty();

        headerValue.TryGetValue(optionsExcelMappingModel.CustomerName, out var customerName);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerBuildingNo, out var buildingNo);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerBuildingName, out var buildingName);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerStreet, out var customerStreet);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerAlley, out var customerAlley);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerVillage, out var customerVillage);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerVillageNo, out var customerVillageNo);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerSubDistrict, out var customerSubDistrict);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerDistrict, out var customerDistrict);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerProvince, out var customerProvince);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerPostcode, out var postcode);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerCountry, out var customerCountry);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerTaxId, out var customerTaxId);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerBranchNo, out var customerBranchNo);
        headerValue.TryGetValue(optionsExcelMappingModel.CustomerMobileNo, out var customerMobileNo);

        returnResult.Name = customerName;
        returnResult.TaxId = customerTaxId;
        returnResult.TaxIdSchemeId = headerValue.GetValueOrDefault(optionsExcelMappingModel.CustomerTaxType);

        // Only the exact scheme "TXID" gets the branch number appended. Any other scheme keeps the
        // bare tax ID.
        if (returnResult.TaxIdSchemeId == "TXID")
        {
            returnResult.TaxId = customerTaxId + customerBranchNo;
        }

        returnResult.BuildingNumber = buildingNo;
        returnResult.BuildingName = buildingName;

        var addressLine1 = new StringBuilder();

        addressLine1.SetAddressLine(buildingNo, false);
        addressLine1.SetAddressLine(buildingName);
        addressLine1.SetAddressLine(customerVillage);
        addressLine1.SetAddressLine(customerVillageNo);
        addressLine1.SetAddressLine(customerAlley);
        addressLine1.SetAddressLine(customerStreet);

        var addressLine2 = new StringBuilder();

        addressLine2.SetAddressLine(customerSubDistrict);
        addressLine2.SetAddressLine(customerDistrict);
        addressLine2.SetAddressLine(customerProvince);

        returnResult.AddressLine1 = addressLine1.ToString();
        returnResult.AddressLine2 = addressLine2.ToString();
        returnResult.StreetName = customerStreet;
        returnResult.Postcode = postcode;

        var provinceModel = await this.provinceRepository.GetProvinceByName(customerProvince);
        var districtModel = provinceModel != null ? await this.districtRepository.GetDistrictByName(provinceModel.ProvinceCode, customerDistrict) : null;
        var subDistrictModel = districtModel != null ? await this.subDistrictRepository.GetSubDistrictByName(districtModel.DistrictCode, customerSubDistrict) : null;

        // The party's subdivision fields receive repository codes, not the names typed in the
        // sheet, and stay null when a lookup does not match.
        returnResult.PhoneNumber = customerMobileNo;
        returnResult.CountrySubDivisionName = provinceModel?.ProvinceCode;
        returnResult.CityName = districtModel?.DistrictCode;
        returnResult.CitySubDivisionName = subDistrictModel?.SubDistrictCode;
        returnResult.CountryId = string.IsNullOrEmpty(customerCountry) ? "TH" : customerCountry;
        returnResult.Alley = customerAlley;
        returnResult.Village = customerVillage;
        returnResult.VillageNo = customerVillageNo;
        returnResult.Street = customerStreet;

        return returnResult;
    }

    /// <summary>
    /// Missing reference columns leave the matching properties null.
    /// </summary>
    public static HAdditionalReferencedDocument CreateHAdditionalReferencedDocument(Dictionary<int, string> headerValue, ExcelMappingModel excelMapping)
    {
        return new HAdditionalReferencedDocument()
        {
            IssueAssignedId = headerValue.GetValueOrDefault(excelMapping.ReferNo),
            IssueDateTime = headerValue.GetValueOrDefault(excelMapping.ReferDate),
            ReferenceTypeCode = headerValue.GetValueOrDefault(excelMapping.ReferType),
        };
    }

    /// <summary>
    /// Currency and tax type are fixed values. The rate comes from the options, while the base and
    /// VAT come from the calculate model and are rounded by RoundDecimal.
    /// </summary>
    public static HApplicableTradeTax CreateHApplicableTradeTax(HeaderCalculateModel model)
    {
        return new HApplicableTradeTax()
        {
            CurrencyCode = "THB",
            TypeCode = "VAT",
            IsIncludeVat = model.IsIncludeVat,
            CalculatedRate = model.VatRate.ToString(CultureInfo.InvariantCulture),
            BasisAmount = RoundDecimal(model.BasisAmount).ToString(CultureInfo.InvariantCulture),
            CalculatedAmount = RoundDecimal(model.Vat).ToString(CultureInfo.InvariantCulture),
        };
    }

    /// <summary>
    /// An allowance is filled only when the discount column parses to a value above 0, otherwise an
    /// empty allowance is returned. ActualAmount keeps the raw text, and the reason code comes from
    /// the options rather than the row.
    /// </summary>
    public static HSpecifiedTradeAllowance CreateHSpecifiedTradeAllowance(Dictionary<int, string> headerValue, IXLWorksheet worksheetDiscountType, ExcelMappingModel excelMapping)
    {
        var allowance = new HSpecifiedTradeAllowance();
        var discountTypes = GetDiscountTypeByWorkSheet(worksheetDiscountType);

        if (headerValue.TryGetValue(excelMapping.DocumentDiscount, out var discount) && decimal.TryParse(discount, out var actualAmount) && actualAmount > 0)
        {
            allowance.ChargeIndicator = "false";
            allowance.ActualAmount = discount;
            allowance.ReasonCode = excelMapping.ReasonCode.ToString();
            // If no discount type has this code, FirstOrDefault yields a default pair, so Reason
            // is null.
            allowance.Reason = discountTypes.FirstOrDefault(o => o.Value == allowance.ReasonCode).Key;
        }

        return allowance;
    }

    /// <summary>
    /// Most totals are rounded. OriginalInformationAmount is written unrounded: the refer total
    /// when it is positive, otherwise BasisAmount.
    /// </summary>
    public static HSpecifiedTradeSettlementHeaderMonetarySummation CreateHSpecifiedTradeSettlementHeaderMonetarySummation(HeaderCalculateModel model)
    {
        return new HSpecifiedTradeSettlementHeaderMonetarySummation()
        {
            OriginalInformationAmount = model.ReferAmountTotal > 0 ? model.ReferAmountTotal.ToString(CultureInfo.InvariantCulture) : model.BasisAmount.ToString(CultureInfo.InvariantCulture),
            LineTotalAmount = RoundDecimal(model.SubTotal).ToString(CultureInfo.InvariantCulture),
            DifferenceSalesInformationAmount = RoundDecimal(model.DifferenceSales).ToString(CultureInfo.InvariantCulture),
            AllowanceTotalAmount = RoundDecimal(model.Discount).ToString(CultureInfo.InvariantCulture),
            ChargeTotalAmount = string.Empty,
            TaxBasisTotalAmount = RoundDecimal(model.BasisAmount).ToString(CultureInfo.InvariantCulture),
            TaxTotalAmount = RoundDecimal(model.Vat).ToString(CultureInfo.InvariantCulture),

            GrandTotalAmount = RoundDecimal(model.TotalAmount).ToString(CultureInfo.InvariantCulture),
        };
    }

    /// <summary>
    /// Parses with the current culture. A missing key or non-numeric text returns defaultValue,
    /// which is 0 unless given.
    /// </summary>
    private static decimal ParseDecimalOrDefault(Dictionary<int, string> values, int key, decimal defaultValue = 0m)
    {
        if (values.TryGetValue(key, out var raw) && decimal.TryParse(raw, out var result))
            return result;
        return defaultValue;
    }

    /// <summary>
    /// Returns an empty string by default for a missing key. Calls written as
    /// dictionary.GetValueOrDefault(key) elsewhere bind to the framework extension, which returns
    /// null instead.
    /// </summary>
    private static string GetValueOrDefault(Dictionary<int, string> dictionary, int key, string defaultValue = "")
    {
        if (dictionary.TryGetValue(key, out var result))
            return result;
        return defaultValue;
    }

    /// <summary>
    /// Null, empty or non-numeric input returns defaultValue, because TryParse reports false for
    /// all three.
    /// </summary>
    private static decimal ParseDecimal(string input, decimal defaultValue = 0m)
    {
        if (!decimal.TryParse(input, out var value))
            return defaultValue;
        return value;
    }
}
