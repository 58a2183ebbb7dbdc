/*
 * A company's buyer, keyed in ValdaRiaDbContext by TaxId plus CompanyCode, so one tax id can
 * appear once per company; the address parts are held as codes.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class Customer
{
    public string CompanyCode { get; set; }
    public string TaxId { get; set; }
    public string TaxIdSchemeId { get; set; }
    public string CustomerName { get; set; }
    public string EmailAddress { get; set; }
    public string Address1 { get; set; }
    public string SubDistrictCode { get; set; }
    public string DistrictCode { get; set; }
    public string ProvinceCode { get; set; }
    public string PostCode { get; set; }
    public string CountryCode { get; set; }
}
