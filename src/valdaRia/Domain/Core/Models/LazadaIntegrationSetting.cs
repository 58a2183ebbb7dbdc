#nullable disable

namespace valdaRia.Domain.Core.Models;

/// <summary>
/// A Lazada seller's integration: the company profile and document type its orders become.
/// </summary>
public class LazadaIntegrationSetting
{
    public string SellerId { get; set; }
    public bool IsActive { get; set; }
    public string AccessToken { get; set; }
    public string CompanyProfileId { get; set; }
    public string DocumentType { get; set; }
}
