namespace valdaRia.Core.Domain.ViewModels.Addresses;

/// <summary>
/// Mapped by name from Province.
/// </summary>
public class ProvinceViewModel
{
}
