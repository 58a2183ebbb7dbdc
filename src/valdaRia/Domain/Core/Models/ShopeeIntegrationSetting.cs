#nullable disable

namespace valdaRia.Domain.Core.Models;

/// <summary>
/// A Shopee shop's integration: the company profile and document type its orders become.
/// </summary>
public class ShopeeIntegrationSetting
{
    public long ShopId { get; set; }
    public bool IsActive { get; set; }
    public string ShopAccessToken { get; set; }
    public string CompanyProfileId { get; set; }
    public string DocumentType { get; set; }
}
