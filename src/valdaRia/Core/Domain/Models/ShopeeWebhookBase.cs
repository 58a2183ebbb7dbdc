using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

/// <summary>
/// Shopee push envelope (snake_case JSON).
/// </summary>
[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeWebhookBase<T>
{
    public long ShopId { get; set; }
    public T Data { get; set; }
}
