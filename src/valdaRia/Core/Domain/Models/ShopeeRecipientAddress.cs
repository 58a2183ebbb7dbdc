/*
 * Delivery address of a Shopee order; the post code binds zipcode, since the naming strategy
 * treats Zipcode as one word.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeRecipientAddress
{
    public string Phone { get; set; }
    public string Town { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string Zipcode { get; set; }
}
