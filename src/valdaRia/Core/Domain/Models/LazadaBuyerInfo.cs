namespace valdaRia.Core.Domain.Models;

/// <summary>
/// Buyer details taken from a Lazada order's shipping and billing addresses.
/// </summary>
public class LazadaBuyerInfo
{
    public bool IsCompany { get; set; }
    public string Name { get; set; }
    public string Phone { get; set; }
    public string PostCode { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string City { get; set; }
    public string State { get; set; }
}
