/*
 * Turns a Lazada order, its items, its fee transactions and an optional voucher into a
 * DataImportModel that holds one delivery model with one document. ConvertStandardModel first
 * resolves the company profile and template token, and returns null if any lookup fails. It then
 * builds VAT-inclusive item lines, adds a shipping line, and spreads the order voucher over the
 * lines. The running totals pass between these helpers by ref, so item processing, then shipping,
 * then discount must stay in that order. After the header is built, a postcode lookup can
 * overwrite buyer address fields, and a final step fills in a placeholder address and adds the
 * branch suffix to the tax id.
 */
using AutoMapper;
using ClosedXML.Excel;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using Exceptionless;
using LinqKit;
using Mapster;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Globalization;
using ZonedDateTime;
using Detail = valdaRia.Core.Domain.ViewModels.Detail;
using HeaderRef = valdaRia.Core.Domain.ViewModels.Header;
using XLColor = ClosedXML.Excel.XLColor;

namespace valdaRia.Core.Generator.Services;

/// <summary>
/// Service for converting between standard model and other data formats
/// </summary>
public partial class ConvertorService : IConvertorService
{
  #region Lazada Private Methods

  /// <summary>
  /// Runs a chain of lookups from the setting's profile id to the profile, then the product, then
  /// the token; at the first failure it submits an Exceptionless error log and returns null.
  /// </summary>
  private async Task<(valdaRia.Domain.Core.Models.CompanyProfile profile, valdaRia.Domain.Core.Models.TemplateToken token)?> ValidateLazadaSettingsAsync(valdaRia.Domain.Core.Models.LazadaIntegrationSetting setting)
  {
    // CompanyProfileId is held as a string, so a non-numeric value ends the chain here before any
    // repository call.
    if (!int.TryParse(setting.CompanyProfileId, out int companyProfileId))
    {
      ExceptionlessClient.Default.CreateLog($"[LazadaConvertStandardModel] Can't parse CompanyProfileId - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error)
              .AddTags("ConvertStandardModel", "Lazada")
              .AddObject(setting, "setting")
              .Submit();
      return null;
    }

    var profile = await companyProfileRepository.GetByCompanyProfileId(companyProfileId);
    if (profile == null || string.IsNullOrWhiteSpace(profile.CompanyCode))
    {
      ExceptionlessClient.Default.CreateLog($"[LazadaConvertStandardModel] CompanyProfile is null or white space - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error)
        .AddTags("ConvertStandardModel", "Lazada")
        .AddObject(companyProfileId, "companyProfileId")
        .Submit();
      return null;
    }

    // The product is looked up by the first seven characters of the company code along with the
    // full code; for example "ABCDEFGH12" gives "ABCDEFG", and a code shorter than seven
    // characters is used whole.
    var companyProfileCode = profile.CompanyCode.Length >= 7 ? profile.CompanyCode.Substring(0, 7) : profile.CompanyCode;
    var product = await productRepository.GetProductByCompanyProfileCode(companyProfileCode, profile.CompanyCode);
    if (product == null)
    {
      ExceptionlessClient.Default.CreateLog($"[LazadaConvertStandardModel] Product is null - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error)
      .AddTags("ConvertStandardModel", "Lazada")
      .AddObject(profile, "profile")
      .Submit();
      return null;
    }

    var token = await templateTokenRepository.GetByProductCode(product.ProductCode);
    if (token == null)
    {
      ExceptionlessClient.Default.CreateLog($"[LazadaConvertStandardModel] TemplateToken is null - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error)
        .AddTags("ConvertStandardModel", "Lazada")
        .AddObject(product, "product")
        .Submit();
      return null;
    }

    return (profile, token);
  }

  /// <summary>
  /// Shipping address fields are preferred; when AddressShipping is null the billing address takes
  /// its place. A non-blank BranchNumber marks the buyer as a company, which later chooses the TXID
  /// scheme.
  /// </summary>
  private static Core.Domain.Models.LazadaBuyerInfo ExtractLazadaBuyerInfo(Core.Domain.Models.LazadaOrder order)
  {
    bool isCompany = !string.IsNullOrWhiteSpace(order.BranchNumber);

    var billing = order.AddressBilling;
    var shipping = order.AddressShipping ?? billing;
    // Blank name parts are dropped before joining; if both shipping names are blank, the
    // customer's own first and last names are used.
    string buyerName = string.Join(" ", new[] { shipping?.FirstName, shipping?.LastName }.Where(x => !string.IsNullOrWhiteSpace(x)));
    if (string.IsNullOrWhiteSpace(buyerName))
    {
      buyerName = string.Join(" ", new[] { order.CustomerFirstName, order.CustomerLastName }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    string? buyerPhone = new[] { shipping?.Phone, shipping?.Phone2, billing?.Phone }.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
    // Postcode falls back in order: shipping PostCode, then shipping Address5, then billing
    // PostCode.
    string? buyerPostCode = !string.IsNullOrWhiteSpace(shipping?.PostCode)
        ? shipping.PostCode
        : !string.IsNullOrWhiteSpace(shipping?.Address5)
            ? shipping.Address5
            : billing?.PostCode;

    string? line1 = !string.IsNullOrWhiteSpace(shipping?.Address1) ? shipping.Address1 : billing?.Address1;
    // Joins shipping Address2 to Address4 with spaces, giving an empty string rather than null
    // when all are blank.
    string line2 = string.Join(" ", new[] { shipping?.Address2, shipping?.Address3, shipping?.Address4 }.Where(x => !string.IsNullOrWhiteSpace(x)));
    // The ?? operator only skips null, so an empty but non-null Address4 is used instead of City.
    // City and State can later be replaced by the postcode lookup.
    string? city = shipping?.Address4 ?? shipping?.City;
    string? state = shipping?.Address3;

    return new Core.Domain.Models.LazadaBuyerInfo
    {
      IsCompany = isCompany,
      Name = buyerName,
      Phone = buyerPhone,
      PostCode = buyerPostCode,
      AddressLine1 = line1,
      AddressLine2 = line2,
      City = city,
      State = state
    };
  }

  /// <summary>
  /// Merges order rows that share SKU, name and price string into one line whose quantity is the
  /// number of rows. The gross total is returned twice, and the second copy becomes the pre-voucher
  /// total.
  /// </summary>
  private static (List<Detail> details, decimal totalBasis, decimal totalTax, decimal totalGross, decimal totalGrossBeforeVoucher)
  ProcessLazadaOrderItems(List<Core.Domain.Models.LazadaOrderItem> orderItems)
  {
    var details = new List<Detail>();
    decimal totalBasis = 0m;
    decimal totalTax = 0m;
    decimal totalGross = 0m;

    // A null list is treated as empty, which gives no lines and zero totals. The price is part of
    // the key as a string, so one SKU at two different prices gives two lines.
    foreach (var itemGroup in (orderItems ?? new List<Core.Domain.Models.LazadaOrderItem>()).GroupBy(it => new { it.Sku, it.Name, it.ItemPrice }))
    {
      var first = itemGroup.First();
      int qty = itemGroup.Count();

      // This overload parses with the current culture, and an unparseable price leaves 0, so that
      // line has zero net and VAT.
      decimal.TryParse(first.ItemPrice, out decimal salePrice);
      // Item prices are VAT-inclusive; the line net is the line gross divided by 1.07 and rounded,
      // and VAT is the rest of the gross. Example: 107.00 x 3 gives net 300.00, VAT 21.00, gross
      // 321.00; 100.00 x 3 gives net 280.37, VAT 19.63, gross 300.00.
      decimal lineGross = RoundDecimal(salePrice * qty, 2);
      decimal lineNet = salePrice > 0 ? RoundDecimal(decimal.Divide(lineGross, 1.07m), 2) : 0m;
      decimal lineVat = salePrice > 0 ? lineGross - lineNet : 0m;

      // The line's tax BasisAmount holds the gross amount, not the net, and the line allowance is
      // always zero.
      var line = new Detail
      {
        IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
        {
          Id = first.Sku,
          Name = first.Name,
          ChargeAmount = salePrice.ToString("F2"),
          BilledQuantity = qty.ToString(),
          BilledQuantityUnit = "ea",
        },
        ApplicableTradeTax = new DApplicableTradeTax
        {
          TypeCode = "VAT",
          CalculatedRate = "7",
          BasisAmount = lineGross.ToString("F2"),
          CalculatedAmount = lineVat.ToString("F2"),
        },
        SpecifiedTradeAllowance = new DSpecifiedTradeAllowance
        {
          ChargeIndicator = "false",
          ActualAmount = "0.00",
          ReasonCode = "95",
          Reason = "ส่วนลดจากราคาปกติ",
        },
        SpecifiedTradeSettlementMonetarySummation = new DSpecifiedTradeSettlementMonetarySummation
        {
          NetLineTotalAmount = lineNet.ToString("F2"),
          TaxTotalAmount = lineVat.ToString("F2"),
          NetIncludingTaxesLineTotalAmount = lineGross.ToString("F2"),
        }
      };

      details.Add(line);
      // Totals are summed from already rounded line values, so the header totals equal the sums of
      // the lines.
      totalBasis += lineNet;
      totalTax += lineVat;
      totalGross += lineGross;
    }
    return (details, totalBasis, totalTax, totalGross, totalGross);
  }

  /// <summary>
  /// Adds one shipping line built from fee-type "7" transactions of this order. It returns with
  /// nothing added when the transaction list is null.
  /// </summary>
  private static void ProcessLazadaShippingFee(
      Core.Domain.Models.LazadaOrder order,
      List<Core.Domain.Models.LazadaTransactionDetail>? transactions,
      List<Detail> details,
      ref decimal totalBasis,
      ref decimal totalTax,
      ref decimal totalGross,
      ref decimal totalGrossBeforeVoucher)
  {
    var shippingLines = transactions?.Where(t => t.FeeType == "7" && t.OrderNo == order.OrderNumber).ToList();
    if (shippingLines == null) return;

    decimal shippingGross = 0m;
    // A parseable ShippingFee on the order takes precedence over the transaction amounts; both are
    // parsed with the invariant culture.
    if (!string.IsNullOrWhiteSpace(order.ShippingFee) && decimal.TryParse(order.ShippingFee, NumberStyles.Any, CultureInfo.InvariantCulture, out var orderShippingFee))
    {
      shippingGross = orderShippingFee;
    }
    else
    {
      shippingGross = shippingLines.Sum(t => decimal.TryParse(t.Amount, NumberStyles.Any, CultureInfo.InvariantCulture, out var amt) ? amt : 0m);
    }

    // No line is added for a zero or negative fee.
    if (shippingGross <= 0) return;

    // The tax always comes from the transactions' VatInAmount, even when the gross came from the
    // order field.
    decimal shippingTax = shippingLines.Sum(t => decimal.TryParse(t.VatInAmount, NumberStyles.Any, CultureInfo.InvariantCulture, out var vat) ? vat : 0m);

    // When there is no usable transaction VAT, 7% is backed out of the gross; for example, 40.00
    // gives base 37.38 and tax 2.62.
    if (shippingTax <= 0)
    {
      decimal baseAmount = RoundDecimal(shippingGross / 1.07m, 2);
      shippingTax = RoundDecimal(shippingGross - baseAmount, 2);
    }

    // The base is the gross minus the tax, so base plus tax always equals the gross exactly.
    decimal shippingBase = RoundDecimal(shippingGross - shippingTax, 2);
    decimal shippingFeeGross = RoundDecimal(shippingGross, 2);

    var shippingLine = new Detail
    {
      IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem
      {
        Id = "DC-0001",
        Name = "ค่าจัดส่งสินค้า",
        ChargeAmount = shippingGross.ToString("F2"),
        BilledQuantity = "1",
        BilledQuantityUnit = "ea",
      },
      ApplicableTradeTax = new DApplicableTradeTax
      {
        TypeCode = "VAT",
        CalculatedRate = "7",
        BasisAmount = shippingFeeGross.ToString("F2"),
        CalculatedAmount = shippingTax.ToString("F2"),
      },
      SpecifiedTradeAllowance = new DSpecifiedTradeAllowance
      {
        ChargeIndicator = "false",
        ActualAmount = "0.00",
        ReasonCode = "95",
        Reason = "ส่วนลดจากราคาปกติ",
      },
      SpecifiedTradeSettlementMonetarySummation = new DSpecifiedTradeSettlementMonetarySummation
      {
        NetLineTotalAmount = shippingBase.ToString("F2"),
        TaxTotalAmount = shippingTax.ToString("F2"),
        NetIncludingTaxesLineTotalAmount = shippingFeeGross.ToString("F2"),
      }
    };

    details.Add(shippingLine);

    totalBasis += shippingBase;
    totalTax += shippingTax;
    totalGross += shippingFeeGross;
    // Shipping also counts in the pre-voucher total, which the discount step leaves unchanged.
    totalGrossBeforeVoucher += shippingFeeGross;
  }

  /// <summary>
  /// Subtracts the order voucher from the gross and recomputes basis and VAT for the header and for
  /// each line. It does nothing when the voucher is blank, unparseable (read with the current
  /// culture), zero or negative, or when the gross is not positive.
  /// </summary>
  private static void ApplyLazadaGlobalDiscountAndRecalculateVat(string? voucherString, List<Detail> details, ref decimal totalBasis, ref decimal totalTax, ref decimal totalGross)
  {
    decimal discount = 0m;
    if (!string.IsNullOrWhiteSpace(voucherString))
    {
      decimal.TryParse(voucherString, out discount);
    }

    if (discount <= 0 || totalGross <= 0) return;

    decimal grossBeforeDiscount = totalGross;
    // A discount larger than the gross brings the gross to zero rather than below it.
    decimal grossAfterDiscount = RoundDecimal(totalGross - discount, 2);
    if (grossAfterDiscount < 0) grossAfterDiscount = 0m;

    // The tax is 7% of the rounded basis, not the gross minus the basis; for example, 100.00 gives
    // basis 93.46 and tax 6.54.
    decimal newTotalBasis = RoundDecimal(grossAfterDiscount / 1.07m, 2);
    decimal newTotalTax = RoundDecimal(newTotalBasis * 0.07m, 2);

    // With no lines, only the totals change.
    if (details == null || details.Count == 0)
    {
      totalBasis = newTotalBasis;
      totalTax = newTotalTax;
      totalGross = grossAfterDiscount;
      return;
    }

    // Each line except the last gets its share of the new VAT and of the new basis rounded to 2
    // places, and the last line takes whatever is left, so the line VAT and net amounts always sum
    // exactly to the header VAT and basis despite rounding.
    decimal remainingVat = newTotalTax;
    decimal remainingNet = newTotalBasis;
    int lineCount = details.Count;
    for (int i = 0; i < lineCount; i++)
    {
      var item = details[i];

      decimal itemTotal = 0m;
      // Each line's share comes from the gross written as text by the earlier steps. Example:
      // lines of 60 and 40, voucher 10, new gross 90, basis 84.11, tax 5.89. The first line gets
      // VAT 3.53 and net 50.47, and the last gets VAT 2.36 and net 33.64.
      decimal.TryParse(item.SpecifiedTradeSettlementMonetarySummation.NetIncludingTaxesLineTotalAmount, NumberStyles.Any, CultureInfo.InvariantCulture, out itemTotal);
      decimal ratio = grossBeforeDiscount > 0 ? itemTotal / grossBeforeDiscount : 0m;
      
      decimal itemVat = (i == lineCount - 1) ? remainingVat : RoundDecimal(newTotalTax * ratio, 2);
      decimal itemNet = (i == lineCount - 1) ? remainingNet : RoundDecimal(newTotalBasis * ratio, 2);
      remainingVat -= itemVat;
      remainingNet -= itemNet;

      // BasisAmount and NetIncludingTaxesLineTotalAmount stay at the line's gross before the
      // discount, while net and VAT now reflect it.
      item.ApplicableTradeTax.BasisAmount = itemTotal.ToString("F2");
      item.ApplicableTradeTax.CalculatedAmount = itemVat.ToString("F2");

      item.SpecifiedTradeSettlementMonetarySummation.NetLineTotalAmount = itemNet.ToString("F2");
      item.SpecifiedTradeSettlementMonetarySummation.TaxTotalAmount = itemVat.ToString("F2");
    }

    totalBasis = newTotalBasis;
    totalTax = newTotalTax;
    totalGross = grossAfterDiscount;
  }

  /// <summary>
  /// Looks the postcode up in the address repository and, only when the zip code, sub-district and
  /// district all resolve, rewrites the buyer's AddressLine2 from their names. Otherwise the buyer
  /// fields are left as they are.
  /// </summary>
  private async Task UpdateLazadaBuyerAddressWithPostCode(Document document, string? postCode, CancellationToken cancellationToken)
  {
    if (string.IsNullOrWhiteSpace(postCode))
    {
      return;
    }

    var zipCode = await addressV2Repository.GetZipCodeByCodeAsync(postCode, cancellationToken);
    var subDistrict = zipCode?.SubDistrictCodeNavigation;
    var district = subDistrict?.DistrictCodeNavigation;
    if (zipCode == null || subDistrict == null || district == null)
    {
      return;
    }

    var province = district.ProvinceCodeNavigation;
    document.Header.BuyerTradeParty.AddressLine2 = string.Join(" ", new[]
    {
        subDistrict.SubDistrictName,
        district.DistrictName,
        province?.ProvinceName
    }.Where(part => !string.IsNullOrWhiteSpace(part)));

    // The sub-division, city and country sub-division fields get codes, not names, replacing the
    // values taken from the raw address. The province code comes from the district, so it is set
    // even when the province record is null.
    document.Header.BuyerTradeParty.CitySubDivisionName = zipCode.SubDistrictCode;
    document.Header.BuyerTradeParty.CityName = district.DistrictCode;
    document.Header.BuyerTradeParty.CountrySubDivisionName = district.ProvinceCode;
    document.Header.BuyerTradeParty.CountryId = "TH";
  }

  /// <summary>
  /// Must run after TaxId and TaxIdSchemeId are set, because it adds to TaxId in place. A second
  /// call would add the suffix again.
  /// </summary>
  private static void FinalizeLazadaBuyerInformation(Document document, Core.Domain.Models.LazadaOrder order)
  {
    var buyer = document.Header.BuyerTradeParty;
    if (string.IsNullOrWhiteSpace(buyer.AddressLine1))
    {
      document.Header.BuyerTradeParty.AddressLine1 = "-";
    }

    if (buyer.TaxIdSchemeId == "TXID")
    {
      // For TXID buyers, "00000" is added when the branch is blank or equals the fixed Thai branch
      // label; otherwise the branch text itself is added.
      if (string.IsNullOrWhiteSpace(order.BranchNumber) || string.Equals(order.BranchNumber, "สำนักงานใหญ่", StringComparison.OrdinalIgnoreCase))
      {
        document.Header.BuyerTradeParty.TaxId += "00000";
      }
      else
      {
        document.Header.BuyerTradeParty.TaxId += order.BranchNumber;
      }
    }
  }

  #endregion

  /// <summary>
  /// Converts Lazada order to standard model format
  /// </summary>
  public async Task<DataImportModel?> ConvertStandardModel(
    valdaRia.Domain.Core.Models.LazadaIntegrationSetting setting,
    Core.Domain.Models.LazadaOrder order,
    List<Core.Domain.Models.LazadaOrderItem> orderItems,
    List<Core.Domain.Models.LazadaTransactionDetail>? transactions,
    Core.Domain.Models.LazadaVoucher? voucher = null,
    CancellationToken cancellationToken = default)
  {
    // A null here means a log entry was already submitted, and the caller receives null.
    var companyContext = await ValidateLazadaSettingsAsync(setting);
    if (companyContext == null) return null;
    var (profile, token) = companyContext.Value;

    var buyerInfo = ExtractLazadaBuyerInfo(order);

    // The SMS number comes from the trimmed billing phone, while the document's buyer PhoneNumber
    // is a fixed value. The delivery type and the alert flag both follow IsSendSms.
    var deliveryModel = new DeliveryModel
    {
      DeliveryInfo = new DeliveryInfo
      {
        CompanyCode = profile.CompanyCode,
        EmailAddress1 = string.Empty,
        SMSTelNo1 = order.AddressBilling?.Phone?.Trim() ?? string.Empty,
        TemplateToken = token.Token,
        eDeliveryType = profile.IsSendSms == true ? "3" : "1",
        IsAlertbySMS = profile.IsSendSms == true ? "1" : "0",
        Password = null
      }
    };

    var (details, totalBasis, totalTax, totalGross, totalGrossBeforeVoucher) = ProcessLazadaOrderItems(orderItems);
    ProcessLazadaShippingFee(order, transactions, details, ref totalBasis, ref totalTax, ref totalGross, ref totalGrossBeforeVoucher);
    // The discount amount comes from order.Voucher; the voucher object only supplies the allowance
    // name in the header.
    ApplyLazadaGlobalDiscountAndRecalculateVat(order.Voucher, details, ref totalBasis, ref totalTax, ref totalGross);

    // When the address line contains " · ", only the text before the first separator is kept.
    if (!string.IsNullOrWhiteSpace(buyerInfo.AddressLine1) && buyerInfo.AddressLine1.Contains(" · "))
    {
      buyerInfo.AddressLine1 = buyerInfo.AddressLine1.Split(" · ")[0].Trim();
    }

    // The header allowance shows the raw voucher string. LineTotalAmount is the gross before the
    // voucher, while GrandTotalAmount is the gross after it.
    var document = new Document
    {
      Header = new HeaderRef
      {
        ExchangedDocument = new HExchangedDocument
        {
          Id = order.OrderNumber,
          Name = "document_type_" + setting.DocumentType,
          TypeCode = setting.DocumentType,
          IssueDateTime = ZonedDateTimeHelper.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
          CreationDateTime = ZonedDateTimeHelper.Now.ToString("yyyy-MM-ddTHH:mm:ss")
        },
        SellerTradeParty = mapper.Map<HSellerTradeParty>(profile),
        BuyerTradeParty = new HBuyerTradeParty
        {
          Name = string.IsNullOrWhiteSpace(buyerInfo.Name) ? "-" : buyerInfo.Name,
          TaxId = order.TaxCode,
          TaxIdSchemeId = buyerInfo.IsCompany == true ? "TXID" : "NIDN",
          Postcode = buyerInfo.PostCode,
          AddressLine1 = string.IsNullOrWhiteSpace(buyerInfo.AddressLine1) ? null : buyerInfo.AddressLine1,
          AddressLine2 = string.IsNullOrWhiteSpace(buyerInfo.AddressLine2) ? null : buyerInfo.AddressLine2,
          PhoneNumber = "0800000000",
          CityName = buyerInfo.City,
          CitySubDivisionName = buyerInfo.State,
          CountrySubDivisionName = buyerInfo.State,
          CountryId = "TH"
        },
        ApplicableTradeTax = new HApplicableTradeTax
        {
          CurrencyCode = "THB",
          TypeCode = "VAT",
          CalculatedRate = "7",
          IsIncludeVat = true,
          BasisAmount = totalBasis.ToString("F2"),
          CalculatedAmount = totalTax.ToString("F2")
        },
        SpecifiedTradeAllowance = new HSpecifiedTradeAllowance
        {
          ChargeIndicator = "false",
          ActualAmount = string.IsNullOrWhiteSpace(order.Voucher) ? "0.00" : order.Voucher,
          ReasonCode = "95",
          Reason = !string.IsNullOrWhiteSpace(voucher?.VoucherName) ? voucher.VoucherName : "ส่วนลด"
        },
        SpecifiedTradeSettlementHeaderMonetarySummation = new HSpecifiedTradeSettlementHeaderMonetarySummation
        {
          LineTotalAmount = totalGrossBeforeVoucher.ToString("F2"),
          TaxBasisTotalAmount = totalBasis.ToString("F2"),
          TaxTotalAmount = totalTax.ToString("F2"),
          GrandTotalAmount = totalGross.ToString("F2")
        }
      },
      Details = details
    };

    // The password is generated before the branch suffix is added at the finalize step, so it uses
    // the bare tax id.
    if (profile?.IsSendPdfPassword == true && string.IsNullOrWhiteSpace(deliveryModel.DeliveryInfo.Password))
    {
      deliveryModel.DeliveryInfo.Password = valdaRia.Core.Domain.Helpers.PasswordHelper.GeneratePassword(document.Header.BuyerTradeParty.TaxId, document.Header.BuyerTradeParty.TaxIdSchemeId);
    }

    // Runs after the header exists because it overwrites the buyer's AddressLine2, city and
    // subdivision fields on the document.
    await UpdateLazadaBuyerAddressWithPostCode(document, buyerInfo.PostCode, cancellationToken);
    FinalizeLazadaBuyerInformation(document, order);

    deliveryModel.Documents.Add(document);

    return new DataImportModel
    {
      DeliveryModels = new List<DeliveryModel> { deliveryModel }
    };
  }

  /// <summary>
  /// Parses with DateParseHandling.None so that date-like strings reach ConvertToDataImportModelV2
  /// as text. Only DeliveryModels are copied, and they are null when the conversion does not return
  /// a DataImportModel.
  /// </summary>
  public async Task<DataImportModel> ConvertJsonToImportModel(string rawData)
  {
    DataImportModel data = new DataImportModel();
    using (StringReader sr = new StringReader(rawData))
    using (JsonTextReader reader = new JsonTextReader(sr)
    {
      DateParseHandling = DateParseHandling.None
    })
    {
      var result = ConvertToDataImportModelV2(await JObject.LoadAsync(reader)) as DataImportModel;
      data.DeliveryModels = result?.DeliveryModels;
    }
    return data;
  }
}
