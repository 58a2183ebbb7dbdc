/*
 * Lazada address block read from snake_case JSON: the attribute maps each property name, for
 * example FirstName to first_name and PostCode to post_code.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class LazadaAddress
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Phone { get; set; }
    public string Phone2 { get; set; }
    /// <summary>
    /// Up to five free-text address lines, kept as separate fields.
    /// </summary>
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string Address3 { get; set; }
    public string Address4 { get; set; }
    public string Address5 { get; set; }
    public string City { get; set; }
    public string PostCode { get; set; }
}
