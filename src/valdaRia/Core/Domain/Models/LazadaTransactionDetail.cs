/*
 * One fee entry tied to a Lazada order by OrderNo; Amount and VatInAmount stay text, read from
 * amount and vat_in_amount.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class LazadaTransactionDetail
{
    public string OrderNo { get; set; }
    public string FeeType { get; set; }
    public string Amount { get; set; }
    public string VatInAmount { get; set; }
}
