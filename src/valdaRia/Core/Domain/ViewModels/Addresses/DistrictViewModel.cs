namespace valdaRia.Core.Domain.ViewModels.Addresses;

/// <summary>
/// Mapped by name from District.
/// </summary>
public class DistrictViewModel
{
    public string DistrictCode { get; set; }
    public string DistrictName { get; set; }
    public string DistrictNameEn { get; set; }
    public string ProvinceCode { get; set; }
}
