namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Buyer of a form view model; CustomerType is the tax id scheme (TXID, NIDN, CCPT, OTHR).
/// </summary>
public class BuyerDetail
{
    public string CustomerType { get; set; }
    public string TaxID { get; set; }
    public string CustomerName { get; set; }
    public string Address { get; set; }
    public string SubDistrict { get; set; }
    public string District { get; set; }
    public string Province { get; set; }
    public string PostCode { get; set; }
}
