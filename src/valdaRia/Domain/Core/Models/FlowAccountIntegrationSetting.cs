namespace valdaRia.Domain.Core.Models;

public class FlowAccountIntegrationSetting
{
    public string CompanyProfileCode { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string DocumentType { get; set; }
}
