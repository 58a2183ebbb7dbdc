/*
 * Company address of a Shopee invoice request; every key carries the company_ prefix, for example
 * CompanyPostCode binds company_post_code, which keeps it apart from ShopeeAddressBreakDown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeCompanyAddressBreakDown
{
    public string CompanyDetailedAddress { get; set; }
    public string CompanyTown { get; set; }
    public string CompanyDistrict { get; set; }
    public string CompanyState { get; set; }
    public string CompanyPostCode { get; set; }
}
