/*
 * Buyer address split into detailed line, town, city, state and post code, bound from snake_case
 * keys such as detailed_address.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeAddressBreakDown
{
    public string DetailedAddress { get; set; }
    public string Town { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string PostCode { get; set; }
}
