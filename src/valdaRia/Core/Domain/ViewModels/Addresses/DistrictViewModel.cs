namespace valdaRia.Core.Domain.ViewModels.Addresses;

/// <summary>
/// Mapped by name from District.
/// </summary>
public class DistrictViewModel
{
}
