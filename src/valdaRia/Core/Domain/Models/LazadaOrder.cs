/*
 * Lazada order header with buyer names, tax code, shipping fee, voucher and two address blocks,
 * bound from snake_case keys such as order_number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class LazadaOrder
{
    public string OrderNumber { get; set; }
    public string BranchNumber { get; set; }
    public string TaxCode { get; set; }
    public string CustomerFirstName { get; set; }
    public string CustomerLastName { get; set; }
    /// <summary>
    /// ShippingFee and Voucher are text, not numbers.
    /// </summary>
    public string ShippingFee { get; set; }
    public string Voucher { get; set; }
    public LazadaAddress AddressBilling { get; set; }
    public LazadaAddress AddressShipping { get; set; }
}
