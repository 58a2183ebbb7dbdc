#nullable disable

namespace valdaRia.Domain.Core.Models;

/// <summary>
/// A company profile's FlowAccount sign-in, pulled at the given hour of the day.
/// </summary>
public class FlowAccountIntegrationSetting
{
    public string CompanyProfileCode { get; set; }
    public int Hour { get; set; }
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string DocumentType { get; set; }
}
