namespace valdaRia.Core.Domain.ViewModels.Addresses;

/// <summary>
/// Mapped by name from SubDistrict.
/// </summary>
public class SubDistrictViewModel
{
    public string SubDistrictCode { get; set; }
    public string SubDistrictName { get; set; }
    public string SubDistrictNameEn { get; set; }
    public string DistrictCode { get; set; }
}
