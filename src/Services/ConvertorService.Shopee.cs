/*
 * Turns a Shopee order-detail response into a DataImportModel holding one delivery, with one
 * document, per order, so each order becomes a VAT document for the configured company. The
 * setting is checked first. The company profile, product and template token are then looked up in
 * that sequence, because each lookup needs the result of the one before it. For each order the
 * buyer comes from Shopee invoice info when present and otherwise from the recipient address, and
 * a postcode lookup adds subdivision codes. Line VAT splits are summed into the header totals. If
 * any check fails, the whole call returns null rather than a partial model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using valdaRia.Core.Domain.Helpers;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Models;
using Exceptionless;
using ZonedDateTime;

namespace valdaRia.Core.Generator.Services
{
    public partial class ConvertorService : IConvertorService
    {
        /// <summary>
        /// Returns null, not an exception, on every failed precondition, so callers must check the
        /// result. The cancellation token is passed only to the postcode lookup, not to the
        /// profile, product or template lookups.
        /// </summary>
        public async Task<DataImportModel?> ConvertStandardModel(ShopeeIntegrationSetting setting, ShopeeGetOrderDetail? orders, IDictionary<string, ShopeeBuyerInvoiceInfo>? invoiceInfos, CancellationToken cancellationToken)
        {
            // Logs the raw inputs before validation, which is why it reads CompanyProfileId
            // through a null-conditional: setting may still be null here.
            ExceptionlessClient.Default.CreateLog($"[Shopee ConvertStandardModel] - CompanyProfileId: {setting?.CompanyProfileId}", Exceptionless.Logging.LogLevel.Info).AddTags("ConvertStandardModel", "Shopee").AddObject(setting, "ShopeeIntegrationSetting").AddObject(orders, "ShopeeGetOrderDetail").AddObject(invoiceInfos, "invoiceInfos").Submit();

            // A null setting, a missing response or an empty order list all end the conversion
            // here, so the rest of the method can dereference setting and the order list freely.
            if (setting == null || orders?.Response?.OrderList == null || orders.Response.OrderList.Count == 0)
            {
                ExceptionlessClient.Default.CreateLog($"[ShopeeConvertStandardModel] Setting or orderList is null - CompanyProfileId: {setting?.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error).AddTags("ConvertStandardModel", "Shopee").AddObject(setting, "setting").Submit();
                return null;
            }

            if (string.IsNullOrWhiteSpace(setting.CompanyProfileId))
            {
                ExceptionlessClient.Default.CreateLog($"[ShopeeConvertStandardModel] CompanyProfileId is null or whitespace - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error).AddTags("ConvertStandardModel", "Shopee").AddObject(setting, "setting").Submit();
                return null;
            }

            // The profile id is stored as a string but looked up as an int: "42" parses to 42,
            // while "4a2" fails and returns null.
            if (!int.TryParse(setting.CompanyProfileId, out var companyProfileId))
            {
                ExceptionlessClient.Default.CreateLog($"[ShopeeConvertStandardModel] Can't parse CompanyProfileId - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error).AddTags("ConvertStandardModel", "Shopee").AddObject(setting, "setting").Submit();
                return null;
            }

            var profile = await companyProfileRepository.GetByCompanyProfileId(companyProfileId);
            // CompanyCode is required because the product lookup below is keyed on it. A blank
            // code is treated the same as a missing profile.
            if (profile == null || string.IsNullOrWhiteSpace(profile.CompanyCode))
            {
                ExceptionlessClient.Default.CreateLog($"[ShopeeConvertStandardModel] CompanyProfile is null or white space - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error).AddTags("ConvertStandardModel", "Shopee").AddObject(companyProfileId, "companyProfileId").Submit();
                return null;
            }

            // The product lookup gets both the first seven characters of the company code and the
            // full code. For example, "ABC12345" gives "ABC1234", and a code of seven characters
            // or fewer is passed unchanged.
            var companyProfileCode = profile.CompanyCode.Length >= 7 ? profile.CompanyCode.Substring(0, 7) : profile.CompanyCode;

            var product = await productRepository.GetProductByCompanyProfileCode(companyProfileCode, profile.CompanyCode);
            if (product == null)
            {
                ExceptionlessClient.Default.CreateLog($"[ShopeeConvertStandardModel] Product is null - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error).AddTags("ConvertStandardModel", "Shopee").AddObject(profile, "profile").Submit();
                return null;
            }

            // The template token is fetched once per call and copied into the delivery info of
            // every order.
            var templateToken = await templateTokenRepository.GetByProductCode(product.ProductCode);
            if (templateToken == null)
            {
                ExceptionlessClient.Default.CreateLog($"[ShopeeConvertStandardModel] TemplateToken is null - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error).AddTags("ConvertStandardModel", "Shopee").AddObject(product, "product").Submit();
                return null;
            }

            var model = new DataImportModel()
            {
                DeliveryModels = new List<DeliveryModel>()
            };

            // Orders are converted in list order, and each one adds exactly one delivery to the
            // model unless an order aborts the whole call.
            foreach (var order in orders.Response.OrderList)
            {
                // The recipient phone is only a default for the SMS number. When invoice info
                // exists, its phone replaces it, even with null. The email stays null unless
                // invoice info supplies one. The delivery type and alert flag both follow the
                // profile's IsSendSms setting.
                var delivery = new DeliveryModel()
                {
                    DeliveryInfo = new DeliveryInfo()
                    {
                        EmailAddress1 = null,
                        SMSTelNo1 = order?.RecipientAddress?.Phone,

                        TemplateToken = templateToken.Token,
                        eDeliveryType = profile?.IsSendSms == true ? "3" : "1",
                        IsAlertbySMS = profile?.IsSendSms == true ? "1" : "0",
                        Password = null
                    }
                };

                // The issue time is the pay time, then the create time, as Unix seconds converted
                // to Thai time (UTC+7, the zone of ZonedDateTimeHelper.Now). The current zoned
                // time is used only when both are missing.
                var exchangedDocument = new HExchangedDocument()
                {
                    Id = order?.OrderSn,
                    Name = "document_type_" + setting.DocumentType,
                    TypeCode = setting.DocumentType,
                    IssueDateTime = (order?.PayTime ?? order?.CreateTime) is long t ?
                                    DateTimeOffset.FromUnixTimeSeconds(t).ToOffset(TimeSpan.FromHours(7)).ToString("yyyy-MM-ddTHH:mm:ss") :
                                    ZonedDateTime.ZonedDateTimeHelper.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                    CreationDateTime = ZonedDateTime.ZonedDateTimeHelper.Now.ToString("yyyy-MM-ddTHH:mm:ss") //[datetime]
                };

                // AutoMapper builds the seller party from the company profile, so every order in a
                // call shares the same seller details.
                var sellerTradeParty = mapper.Map<HSellerTradeParty>(profile);

                // These are the buyer defaults for an order with no invoice info: an empty tax id,
                // the NIDN scheme and the recipient's postcode.
                var buyerTradeParty = new HBuyerTradeParty()
                {
                    TaxId = string.Empty,
                    TaxIdSchemeId = "NIDN",

                    Postcode = order?.RecipientAddress?.Zipcode,
                    CountryId = "TH"
                };

                // Customer invoiceData from Shopee (object)
                if (invoiceInfos != null)
                {
                    // Invoice info is matched by order number, so an order with a blank number or
                    // no entry in the dictionary keeps the defaults above.
                    if (!string.IsNullOrWhiteSpace(order?.OrderSn) && invoiceInfos.TryGetValue(order.OrderSn, out var invoiceInfo))
                    {
                        // TryGetValue can succeed with a null value, so the null-conditional is
                        // needed before reading InvoiceDetail.
                        var invoiceInfoValue = invoiceInfo?
                            .InvoiceDetail;
                        // When an entry exists but its detail is null, the else branch below
                        // abandons the whole conversion, not just this order.
                        if (invoiceInfoValue != null)
                        {
                            // Only an InvoiceType of "company", in any letter case, takes this
                            // branch. Every other value, including null, is handled as personal.
                            if (string.Equals(invoiceInfo.InvoiceType, "company", StringComparison.OrdinalIgnoreCase))
                            {
                                buyerTradeParty.TaxIdSchemeId = "TXID";
                                buyerTradeParty.TaxId = invoiceInfoValue.CompanyTaxId;
                                var branchForCompany = invoiceInfoValue.CompanyBranchId;
                                // A blank branch id falls back to "00000" only when the branch
                                // name equals the fixed literal, compared with ordinal
                                // ignore-case. Any other blank branch leaves the id blank.
                                if (string.IsNullOrWhiteSpace(branchForCompany) && string.Equals(invoiceInfoValue.CompanyBranchName, "สำนักงานใหญ่", StringComparison.OrdinalIgnoreCase))
                                {
                                    branchForCompany = "00000";
                                }
                                // The branch is appended straight onto the tax id. For example,
                                // "1234567890123" plus "00000" gives "123456789012300000". Because
                                // string concatenation treats null as empty, a null tax id with a
                                // null branch becomes an empty string.
                                buyerTradeParty.TaxId += branchForCompany;
                                buyerTradeParty.Name = invoiceInfoValue.CompanyName;
                                delivery.DeliveryInfo.EmailAddress1 = invoiceInfoValue.CompanyEmail;
                            }
                            else // personal
                            {
                                buyerTradeParty.TaxIdSchemeId = "NIDN";
                                buyerTradeParty.TaxId = invoiceInfoValue.TaxId;
                                buyerTradeParty.Name = invoiceInfoValue.Name;
                                delivery.DeliveryInfo.EmailAddress1 = invoiceInfoValue.Email;
                            }

                            // Assigned without a null check, so a missing invoice phone clears
                            // both the buyer phone and the recipient phone that SMS would
                            // otherwise use.
                            buyerTradeParty.PhoneNumber = invoiceInfoValue.PhoneNumber;
                            delivery.DeliveryInfo.SMSTelNo1 = invoiceInfoValue.PhoneNumber;

                            // Unlike the second address line, the first line does not depend on
                            // the invoice type: the company detailed address is preferred, and the
                            // personal one is used only when it is null.
                            var addressLine1 = invoiceInfoValue?.CompanyAddressBreakDown?.CompanyDetailedAddress ?? invoiceInfoValue?.AddressBreakDown?.DetailedAddress;
                            if (!string.IsNullOrWhiteSpace(addressLine1))
                            {
                                buyerTradeParty.AddressLine1 = addressLine1;
                            }

                            string? addressLine2 = null;
                            if (string.Equals(invoiceInfo.InvoiceType, "company", StringComparison.OrdinalIgnoreCase))
                            {
                                // Joins only the non-blank parts with single spaces. For example,
                                // town "A", a null district and state "B" give "A B". If every
                                // part is blank the result is empty, so the line stays unset and
                                // the recipient-address fallback below can fill it.
                                addressLine2 = string.Join(" ", new[]
                                {
                                    invoiceInfoValue?.CompanyAddressBreakDown?.CompanyTown,
                                    invoiceInfoValue?.CompanyAddressBreakDown?.CompanyDistrict,
                                    invoiceInfoValue?.CompanyAddressBreakDown?.CompanyState,
                                }.Where(x => !string.IsNullOrWhiteSpace(x)));
                            }
                            else // Personal
                            {
                                addressLine2 = string.Join(" ", new[]
                                {
                                    invoiceInfoValue?.AddressBreakDown?.Town,
                                    invoiceInfoValue?.AddressBreakDown?.City,
                                    invoiceInfoValue?.AddressBreakDown?.State,
                                }.Where(x => !string.IsNullOrWhiteSpace(x)));
                            }

                            if (!string.IsNullOrWhiteSpace(addressLine2))
                            {
                                buyerTradeParty.AddressLine2 = addressLine2;
                            }

                            // The invoice postcode overrides the recipient postcode only when
                            // non-blank. The lookup below uses whichever value ends up here.
                            var buyerPostCode = invoiceInfoValue?.CompanyAddressBreakDown?.CompanyPostCode ?? invoiceInfoValue?.AddressBreakDown?.PostCode;
                            if (!string.IsNullOrWhiteSpace(buyerPostCode))
                            {
                                buyerTradeParty.Postcode = buyerPostCode;
                            }
                        }
                        else
                        {
                            // Returning here discards all deliveries already built for earlier
                            // orders in this call.
                            ExceptionlessClient.Default.CreateLog($"[ShopeeConvertStandardModel] InvoiceDetail is null - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Error).AddTags("ConvertStandardModel", "Shopee").AddObject(invoiceInfos, "product").Submit();
                            return null;
                        }
                    }
                }

                // Add PDF password for delivery
                if (profile?.IsSendPdfPassword == true && string.IsNullOrWhiteSpace(delivery.DeliveryInfo.Password))
                {
                    // This must run after the invoice block, so the password is derived from the
                    // final tax id and scheme rather than the empty defaults.
                    delivery.DeliveryInfo.Password = PasswordHelper.GeneratePassword(buyerTradeParty.TaxId, buyerTradeParty.TaxIdSchemeId);
                }

                // generate other address from order shopee (object) //[Twn] [City] [State]
                if (string.IsNullOrWhiteSpace(buyerTradeParty.AddressLine2))
                {
                    // This fallback only fills the second address line. The first line is never
                    // taken from the recipient address.
                    var shopeeAddressLine2 = string.Join(" ", new[]
                    {
                        order?.RecipientAddress?.Town,
                        order?.RecipientAddress?.City,
                        order?.RecipientAddress?.State
                    }.Where(x => !string.IsNullOrWhiteSpace(x)));
                    if (!string.IsNullOrWhiteSpace(shopeeAddressLine2))
                    {
                        buyerTradeParty.AddressLine2 = shopeeAddressLine2;
                    }
                }

                // generate other address from customer master (master data)
                if (!string.IsNullOrWhiteSpace(buyerTradeParty.Postcode))
                {
                    // The null-forgiving operator is justified by the non-blank check above. When
                    // the postcode is not found, the subdivision, city and country-subdivision
                    // fields stay unset.
                    var post = await addressV2Repository.GetZipCodeByCodeAsync(buyerTradeParty.Postcode!, cancellationToken); //[T1]
                    if (post != null)
                    {
                        // These are codes taken from the postcode record and its navigation chain,
                        // not display names. A missing navigation level leaves only that field and
                        // the ones after it null.
                        buyerTradeParty.CitySubDivisionName = post.SubDistrictCode;  //[T2]
                        buyerTradeParty.CityName = post.SubDistrictCodeNavigation?.DistrictCode;  //[T3]
                        buyerTradeParty.CountrySubDivisionName = post.SubDistrictCodeNavigation?.DistrictCodeNavigation?.ProvinceCode;  //[T4]
                        buyerTradeParty.CountryId = "TH";  //[T5]
                    }
                }

                // The header tax is fixed at VAT 7% with prices including VAT, and the allowance
                // is zero. Currency falls back to THB only when the order's currency is blank.
                var header = new Header()
                {
                    ExchangedDocument = exchangedDocument,

                    SellerTradeParty = sellerTradeParty,
                    BuyerTradeParty = buyerTradeParty,

                    ApplicableTradeTax = new HApplicableTradeTax()
                    {
                        CurrencyCode = string.IsNullOrWhiteSpace(order?.Currency) ? "THB" : order.Currency, //[currencyCode]
                        TypeCode = "VAT", //[VAT]
                        CalculatedRate = "7", //[rate]
                        IsIncludeVat = true
                    },
                    SpecifiedTradeAllowance = new HSpecifiedTradeAllowance()
                    {
                        ChargeIndicator = "false", //[charge]
                        ActualAmount = 0.00m.ToString("0.00"), //[headertotalcharge]
                        ReasonCode = "95", //[reason]
                        Reason = "ส่วนลดจากราคาปกติ" //[detail]
                    },
                    SpecifiedTradeSettlementHeaderMonetarySummation = new HSpecifiedTradeSettlementHeaderMonetarySummation()
                };

                // The totals are declared inside the order loop, so each order's header sums only
                // its own lines.
                var details = new List<Detail>();
                decimal headerTaxBasisTotalAmount = 0m; //[totalamount]
                decimal headerTaxTotalAmount = 0m; //[totalvat]
                decimal headerGrandTotalAmount = 0m; //[totallinetotal]

                // A null item list produces a document with no details and every header total at
                // 0.00.
                foreach (var item in order?.ItemList ?? new List<ShopeeOrderItem>())
                {
                    // A missing quantity counts as 1. The discounted price wins over the original
                    // price, so discounted 90 with original 100 gives 90. When both are null the
                    // price is 0, and the line totals are 0.
                    var quantity = item?.ModelQuantityPurchased ?? 1;
                    var originalPrice = item?.ModelDiscountedPrice ?? item?.ModelOriginalPrice ?? 0;
                    // Each line is split from its VAT-inclusive total (price × quantity) at 7%:
                    // the net is that total divided by 1.07, rounded to 2 places, and the tax is
                    // the rest. Example: price 107, quantity 3 gives 300.00 net, 21.00 tax and
                    // 321.00 total. Price 100, quantity 3 gives 280.37 net, 19.63 tax and 300.00
                    // total, the VAT-inclusive line total below.
                    var subtotal = RoundDecimal(originalPrice > 0 ? originalPrice * quantity : 0, 2);
                    var taxBasisSubtotal = RoundDecimal(subtotal / 1.07m, 2); //[0]
                    // Tax is taken as the remainder rather than rounded separately, so the net and
                    // tax of each line always add back exactly to the rounded subtotal.
                    var taxSubtotal = subtotal - taxBasisSubtotal; //[1]

                    var name = item?.ItemName;
                    if (!string.IsNullOrWhiteSpace(item?.ModelName))
                    {
                        // The model name is appended in parentheses, so item "Shirt" with model
                        // "Red" becomes "Shirt (Red)". A blank item name uses the model name
                        // alone.
                        name = string.IsNullOrWhiteSpace(name) ? item.ModelName : $"{name} ({item.ModelName})";
                    }

                    // The line id prefers the model SKU, then the item SKU, then the order item id
                    // as text. If all three are missing, the id is null.
                    var detail = new Detail()
                    {
                        IncludedSupplyChainTradeLineItem = new DIncludedSupplyChainTradeLineItem()
                        {
                            Id = !string.IsNullOrWhiteSpace(item?.ModelSku) 
                                    ? item.ModelSku 
                                    : !string.IsNullOrWhiteSpace(item?.ItemSku) 
                                        ? item.ItemSku 
                                        : item?.OrderItemId?.ToString(),
                            Name = name, //[full_name]
                            ChargeAmount = originalPrice.ToString("0.00"), //[price]
                            BilledQuantity = quantity.ToString(), //[qty] 
                            BilledQuantityUnit = "หน่วย" //[unit]
                        },
                        ApplicableTradeTax = new DApplicableTradeTax()
                        {
                            TypeCode = "VAT", //[VAT]
                            CalculatedRate = "7", //[rate]
                            BasisAmount = taxBasisSubtotal.ToString("0.00"), //[0]
                            CalculatedAmount = taxSubtotal.ToString("0.00") // [1]
                        },
                        SpecifiedTradeAllowance = new DSpecifiedTradeAllowance()
                        {
                            ChargeIndicator = "false", //[charge]
                            ActualAmount = 0.00m.ToString("0.00"), //[headertotalcharge]
                            Reason = "ส่วนลดจากราคาปกติ", //[detail]
                            ReasonCode = "95", //[reason]
                        },
                        SpecifiedTradeSettlementMonetarySummation = new DSpecifiedTradeSettlementMonetarySummation() //[setl]
                        {
                            NetLineTotalAmount = taxBasisSubtotal.ToString("0.00"), // [0]
                            TaxTotalAmount = taxSubtotal.ToString("0.00"), // [1]
                            NetIncludingTaxesLineTotalAmount = (originalPrice * quantity).ToString("0.00") // include vat
                        }
                    };

                    details.Add(detail);

                    // The header totals add the already rounded line values, not a fresh split of
                    // the order total. For example, three lines of 10.00 each give 9.35 net, so
                    // the header net is 28.05 with 1.95 tax, whereas 30.00 / 1.07 would round to
                    // 28.04.
                    headerTaxBasisTotalAmount += taxBasisSubtotal;
                    headerTaxTotalAmount += taxSubtotal;
                    headerGrandTotalAmount += subtotal;
                }

                // LineTotalAmount and GrandTotalAmount both take the sum of the per-line totals,
                // price × quantity, so they equal the sum of the VAT-inclusive line totals.
                header.SpecifiedTradeSettlementHeaderMonetarySummation.LineTotalAmount = headerGrandTotalAmount.ToString("0.00");
                // The header net and tax are the sums of the line values, so with the rounded
                // lines they still add up to the grand total.
                header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxBasisTotalAmount = headerTaxBasisTotalAmount.ToString("0.00");
                header.SpecifiedTradeSettlementHeaderMonetarySummation.TaxTotalAmount = headerTaxTotalAmount.ToString("0.00");
                header.SpecifiedTradeSettlementHeaderMonetarySummation.GrandTotalAmount = headerGrandTotalAmount.ToString("0.00");

                // The header's ApplicableTradeTax repeats the same net and tax sums, so both
                // header sections agree.
                header.ApplicableTradeTax.BasisAmount = headerTaxBasisTotalAmount.ToString("0.00");
                header.ApplicableTradeTax.CalculatedAmount = headerTaxTotalAmount.ToString("0.00");

                var document = new Document()
                {
                    Header = header,
                    Details = details
                };

                // Each delivery carries exactly one document, built from one order.
                delivery.Documents.Add(document);
                model.DeliveryModels.Add(delivery);
            }

            // The full converted model is logged at Info level before it is returned. On success
            // it holds one delivery per order.
            ExceptionlessClient.Default.CreateLog($"[ShopeeConvertStandardModel] Data is converted - CompanyProfileId: {setting.CompanyProfileId}", Exceptionless.Logging.LogLevel.Info).AddObject(model, "model").AddTags("ConvertStandardModel", "Shopee").Submit();

            return model;
        }
    }
}
