/*
 * Outer Shopee order-detail reply; the orders sit under response.order_list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeGetOrderDetail
{
    public ShopeeOrderDetailResponse Response { get; set; }
}
