namespace valdaRia.Core.Domain.ViewModels.Addresses;

/// <summary>
/// Mapped by name from Province.
/// </summary>
public class ProvinceViewModel
{
    public string ProvinceCode { get; set; }
    public string ProvinceName { get; set; }
    public string ProvinceNameEn { get; set; }
}
