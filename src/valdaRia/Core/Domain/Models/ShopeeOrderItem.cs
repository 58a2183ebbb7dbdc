/*
 * One Shopee order line; its numeric fields are nullable, so a missing key leaves null rather than
 * zero.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeOrderItem
{
    public long? OrderItemId { get; set; }
    public string ItemName { get; set; }
    public string ItemSku { get; set; }
    public string ModelName { get; set; }
    public string ModelSku { get; set; }
    public int? ModelQuantityPurchased { get; set; }
    /// <summary>
    /// Original and discounted prices are kept apart, and the difference is not computed here.
    /// </summary>
    public decimal? ModelOriginalPrice { get; set; }
    public decimal? ModelDiscountedPrice { get; set; }
}
