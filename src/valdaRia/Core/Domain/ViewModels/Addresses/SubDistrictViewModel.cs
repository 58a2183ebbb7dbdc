namespace valdaRia.Core.Domain.ViewModels.Addresses;

/// <summary>
/// Mapped by name from SubDistrict.
/// </summary>
public class SubDistrictViewModel
{
}
