/*
 * Converts an uploaded Excel workbook into a DataImportModel of deliveries. The method loads
 * company profiles and template tokens, copies the upload into memory and walks the data rows of
 * worksheet 3. Each row that names a known seller branch yields a DeliveryModel with one Document,
 * whose details come from every row sharing its document order value. Column positions come from
 * optionsExcelMappingModel, and CreateDeliveryInfo, CreateDetails and CreateHeaderInfo build the
 * parts.
 */
using ClosedXML.Excel;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Helpers;
using valdaRia.Core.Generator.Interfaces;
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ZonedDateTime;
using Document = valdaRia.Core.Domain.ViewModels.Document;
using Header = valdaRia.Core.Domain.ViewModels.Header;

namespace valdaRia.Core.Generator.Services
{
    public partial class ConvertorService : IConvertorService
    {
        /// <summary>
        /// Builds one delivery per usable data row of worksheet 3. The document and discount types
        /// come from worksheets 12 and 13, so a workbook with fewer sheets fails when they are
        /// opened.
        /// </summary>
        public async Task<DataImportModel> ConvertExcelFileAsync(string companyCode, IFormFile xlsx)
        {
            var importModel = new DataImportModel
            {
                DeliveryModels = []
            };

            // The company's first token is the default for every delivery and is replaced further
            // down when the seller has a token of its own.
            var firstToken = await templateTokenRepository.GetFirstTokenByCompanyCodeAsync(companyCode);

            if (xlsx == null || xlsx.Length == 0)
            {
                throw new ArgumentException("File is empty or null.", nameof(xlsx));
            }

            var companyProfiles = await companyProfileService.GetAllCompanyProfile();

            var sellerPartiesByKey = CreateHSellerTradeParty(companyProfiles);

            // Grouping by name keeps the first profile when names repeat. The comparer is
            // case-sensitive, so row seller names must match profile names exactly.
            var taxIdByName = companyProfiles
                .GroupBy(c => c.CompanyName)
                .ToDictionary(
                    g => g.Key,
                    g => g.First().TaxId,
                    StringComparer.InvariantCulture);

            var companyCodeByName = companyProfiles
                .GroupBy(c => c.CompanyName)
                .ToDictionary(
                    g => g.Key,
                    g => g.First().CompanyCode,
                    StringComparer.InvariantCulture);

            // The company code of each distinct profile name is used as a product code to load the
            // template tokens later looked up per seller.
            var productCodes = companyCodeByName.Select(s => s.Value).ToList();
            var templateTokens = await templateTokenRepository.GetByProductCodes(productCodes);

            using (var fileStream = new MemoryStream())
            {
                await xlsx.CopyToAsync(fileStream);
                using (XLWorkbook workbook = new XLWorkbook(fileStream))
                {
                    var documentDetailWs = workbook.Worksheet(3);
                    IXLWorksheet documentTypeSheet = workbook.Worksheet(12);
                    IXLWorksheet discountTypeSheet = workbook.Worksheet(13);

                    // Skip(1) drops the header row of the used range.
                    var dataRows = documentDetailWs.RangeUsed()
                        .RowsUsed()
                        .Skip(1);

                    // rowIndex rises for every used row, skipped ones included, so the first data
                    // row is 2. It matches the sheet row only when the used range starts at row 1
                    // with no empty rows in between.
                    var rowIndex = 1;
                    foreach (var currentRow in dataRows)
                    {
                        rowIndex++;
                        if (!(currentRow.Cell(1).TryGetValue<string>(out var currentText)
                            && !String.IsNullOrEmpty(currentText)))
                        {
                            continue;
                        }
                        // Non-regular spaces become plain spaces so that splitting, trimming and
                        // the name lookup match the profile names.
                        currentText = RegexHelper.NonRegularSpaceRegex.Value.Replace(currentText, " ");

                        // For example, "Shop - 00001" gives seller "Shop" and branch "00001",
                        // "Shop" alone gives branch "00000", and "A-B-C" gives seller "A" and
                        // branch "C".
                        var sellerNameParts = currentText.Split('-');
                        var sellerName = sellerNameParts[0].Trim();
                        var sellerBranch = sellerNameParts.Length >= 2 ? sellerNameParts[^1].Trim() : "00000";

                        if (!taxIdByName.TryGetValue(sellerName, out var sellerTaxId)) { continue; }

                        // The key joins tax id and branch as text, so tax id "123" with branch
                        // "00000" gives "12300000". It must match the keys produced by
                        // CreateHSellerTradeParty.
                        var tradePartyKey = sellerTaxId + sellerBranch;

                        var hasSellerParty = sellerPartiesByKey.TryGetValue(tradePartyKey, out var sellerParty);

                        if (!hasSellerParty
                            || !currentRow.Cell(optionsExcelMappingModel.DocumentType).TryGetValue<string>(out var documentType)
                            || String.IsNullOrEmpty(documentType)
                            || !currentRow.Cell(optionsExcelMappingModel.DocumentOrder).TryGetValue<string>(out var docOrder)
                            || String.IsNullOrEmpty(docOrder)
                            )
                        {
                            continue;
                        }

                        // The whole row sequence is scanned again for each row, so the lines
                        // include the current row and every other row with the same order value.
                        // Each of those rows that passes the filters builds its own delivery with
                        // the same lines.
                        var docOrderLine = dataRows
                            .Where(d => d.Cell(optionsExcelMappingModel.DocumentOrder).TryGetValue<string>(out var value) && value == docOrder)
                            .ToList();

                        var deliveryModel = new DeliveryModel
                        {
                            DeliveryInfo = CreateDeliveryInfo(currentRow, firstToken, optionsExcelMappingModel),
                        };

                        // remark
                        string? remark;
                        // An unreadable remark cell leaves the remark null instead of failing the
                        // row.
                        if (currentRow.Cell(optionsExcelMappingModel.DocumentRemark).TryGetValue<string>(out var remarkStr))
                        {
                            remark = remarkStr?.Trim();
                        }
                        else
                        {
                            remark = null;
                        }

                        // Validate remark field length
                        if (remark?.Length > 2500)
                        {
                            throw new InvalidOperationException($"Remark field exceeds maximum length of 2500 characters. Current length: {remark.Length}");
                        }

                        var document = new Document
                        {
                            Details = CreateDetails(docOrderLine, currentRow, discountTypeSheet, optionsExcelMappingModel),
                            Remark = remark,
                        };

                        // The header is built after the details because it receives them.
                        // sellerParty is not null here because rows without it were skipped.
                        document.Header = await CreateHeaderInfo(document.Details, currentRow, sellerParty!, documentTypeSheet, discountTypeSheet, xlsx.FileName);

                        // SkipDocument is true only when the trimmed validation status is exactly
                        // "Success", compared case-sensitively.
                        document.ExcelMetadata.Add(new ExcelMetadata
                        {
                            ExcelRowIndex = rowIndex,
                            SkipDocument = currentRow.Cell(optionsExcelMappingModel.ValidationStatus).TryGetValue<string>(out var validationStatus) && validationStatus.Trim() == "Success",
                        });

                        if (companyCodeByName.TryGetValue(sellerName, out var productCode)
                            && templateTokens.TryGetValue(productCode, out var companyToken))
                        {
                            // Delivery info is rebuilt with the seller's own token, replacing the
                            // one made with the default token.
                            deliveryModel.DeliveryInfo = CreateDeliveryInfo(currentRow, companyToken!.Token, optionsExcelMappingModel);

                            var companyHavePdfPassword = companyProfiles.FirstOrDefault(f => f.CompanyCode == productCode)?.IsSendPdfPassword;
                            // IsSendPdfPassword is nullable, so a missing profile or a null flag
                            // leaves the password unset.
                            if (companyHavePdfPassword == true)
                            {
                                var buyerTaxId = document.Header.BuyerTradeParty.TaxId;
                                var buyerIdType = document.Header.BuyerTradeParty.TaxIdSchemeId;
                                deliveryModel.DeliveryInfo!.Password = PasswordHelper.GeneratePassword(buyerTaxId, buyerIdType);
                            }
                        }

                        deliveryModel.Documents.Add(document);
                        importModel.DeliveryModels.Add(deliveryModel);
                    }
                }
            }

            // The file name and cycle time are set once, after every row has been processed.
            importModel.InputFileName = xlsx.FileName;
            importModel.DateCycle = ZonedDateTimeHelper.Now;

            return importModel;
        }
    }
}
