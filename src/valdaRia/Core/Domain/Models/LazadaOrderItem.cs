/*
 * One Lazada order line: SKU, name and price, with ItemPrice read as text from item_price.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class LazadaOrderItem
{
    public string Sku { get; set; }
    public string Name { get; set; }
    public string ItemPrice { get; set; }
}
