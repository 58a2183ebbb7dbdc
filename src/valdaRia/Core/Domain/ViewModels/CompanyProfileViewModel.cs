/*
 * Seller company profile: identity, tax id and branch, address parts with area codes, country, and
 * output options.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class CompanyProfileViewModel
{
    /// <summary>
    /// TenantId is nullable, so a profile may lack a tenant.
    /// </summary>
    public Guid? TenantId { get; set; }
    public string CompanyCode { get; set; }
    public string CompanyName { get; set; }
    public string TaxId { get; set; }
    public string BranchCode { get; set; }
    public string BuildingNumber { get; set; }
    public string BuildingName { get; set; }
    public string Address { get; set; }
    public string Address2 { get; set; }
    public string SubDistrictCode { get; set; }
    public string DistrictCode { get; set; }
    public string ProvinceCode { get; set; }
    public string PostCode { get; set; }
    public string CountryCode { get; set; }
    /// <summary>
    /// IsSendPdfPassword has three states, and null means unset.
    /// </summary>
    public bool? IsSendPdfPassword { get; set; }
    public string LogoFileName { get; set; }
}
