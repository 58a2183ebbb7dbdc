using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

/// <summary>
/// Lazada order status push (snake_case JSON).
/// </summary>
[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class LazadaOrderStatusWebhook
{
    public string SellerId { get; set; }
    public LazadaWebhookData Data { get; set; }
}
