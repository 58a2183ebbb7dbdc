/*
 * Shopee buyer invoice details in two parallel sets: personal name, tax id, contact and address,
 * and company name, tax id, branch, email and address.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

[JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
public class ShopeeInvoiceDetail
{
    public string Name { get; set; }
    public string TaxId { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public ShopeeAddressBreakDown AddressBreakDown { get; set; }
    /// <summary>
    /// The company fields sit beside the personal ones, and this class does not pick between them.
    /// </summary>
    public string CompanyName { get; set; }
    public string CompanyTaxId { get; set; }
    public string CompanyBranchId { get; set; }
    public string CompanyBranchName { get; set; }
    public string CompanyEmail { get; set; }
    public ShopeeCompanyAddressBreakDown CompanyAddressBreakDown { get; set; }
}
