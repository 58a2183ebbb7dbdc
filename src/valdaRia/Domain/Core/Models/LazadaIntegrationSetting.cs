namespace valdaRia.Domain.Core.Models;

public class LazadaIntegrationSetting
{
    public string CompanyProfileId { get; set; }
    public string DocumentType { get; set; }
}
