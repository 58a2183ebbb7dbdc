namespace valdaRia.Core.Generator.ViewModels;

/// <summary>
/// Holds one company's identity and address fields as nullable strings. SendDataSellerResponse
/// carries a list of these. No field is validated or formatted here.
/// </summary>
public class CompanyAddress
{
    public string? CompanyName { get; set; }
    public string? TaxId { get; set; }
    public string? BranchCode { get; set; }
    public string? PhoneNumber { get; set; }
    public string? Address1 { get; set; }
    public string? Address2 { get; set; }
    public string? CityName { get; set; }
    public string? SubDistrict { get; set; }
    public string? District { get; set; }
    public string? Province { get; set; }
    public string? PostCode { get; set; }
}
