namespace valdaRia.Domain.Core.Models;

public class ShopeeIntegrationSetting
{
    public string CompanyProfileId { get; set; }
    public string DocumentType { get; set; }
}
