/*
 * EF Core entity for a company profile: tax id and branch number, address parts held as codes, a
 * phone number, a tenant Guid, SMS and PDF password switches and a logo file name.
 * CompanyProfileId follows EF Core's <Type>Id naming convention, so it is the key without any
 * configuration.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class CompanyProfile
{
    public int CompanyProfileId { get; set; }
    public string CompanyCode { get; set; }
    public string CompanyName { get; set; }
    public string BranchNo { get; set; }
    public string TaxId { get; set; }
    public string PostCode { get; set; }
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string Street { get; set; }
    public string BuildingNumber { get; set; }
    public string BuildingName { get; set; }
    public string SubDistrictCode { get; set; }
    public string DistrictCode { get; set; }
    public string ProvinceCode { get; set; }
    public string CountryCode { get; set; }
    public string PhoneNumber { get; set; }
    public Guid? TenantId { get; set; }
    public bool? IsSendSms { get; set; }
    public bool? IsSendPdfPassword { get; set; }
    public string LogoFileName { get; set; }
}
