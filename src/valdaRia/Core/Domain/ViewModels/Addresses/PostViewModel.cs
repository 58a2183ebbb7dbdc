namespace valdaRia.Core.Domain.ViewModels.Addresses;

/// <summary>
/// Mapped by name from Post.
/// </summary>
public class PostViewModel
{
    public string PostCode { get; set; }
    public string SubDistrictCode { get; set; }
}
