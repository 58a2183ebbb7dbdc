/*
 * One Shopee order: serial, creation and payment times, currency, recipient address and item
 * lines, bound from snake_case keys such as order_sn.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeOrder
{
    public string OrderSn { get; set; }
    public long? CreateTime { get; set; }
    public long? PayTime { get; set; }
    public string Currency { get; set; }
    public ShopeeRecipientAddress RecipientAddress { get; set; }
    public List<ShopeeOrderItem> ItemList { get; set; }
}
