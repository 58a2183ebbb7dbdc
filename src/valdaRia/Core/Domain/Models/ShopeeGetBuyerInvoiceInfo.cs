/*
 * Buyer invoice requests from invoice_info_list; the list stays null if the key is absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeGetBuyerInvoiceInfo
{
    public List<ShopeeBuyerInvoiceInfo> InvoiceInfoList { get; set; }
}
