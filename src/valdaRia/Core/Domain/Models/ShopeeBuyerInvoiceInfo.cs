/*
 * Invoice request for one Shopee order, keyed by OrderSn (order_sn), with its type and the buyer's
 * invoice details.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeBuyerInvoiceInfo
{
    public string OrderSn { get; set; }
    public string InvoiceType { get; set; }
    public ShopeeInvoiceDetail InvoiceDetail { get; set; }
}
