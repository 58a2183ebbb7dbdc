/*
 * Keeps each part as its own string, from building number down to post code; the area parts are
 * codes, not names.
 */
namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Address parts from which the address lines are composed.
/// </summary>
public class AddressGeneratorModel
{
    public string BuildingNumber { get; set; }
    public string BuildingName { get; set; }
    public string Alley { get; set; }
    public string Village { get; set; }
    public string VillageNumber { get; set; }
    public string Street { get; set; }
    /// <summary>
    /// Address1 and Address2 hold free text beside the structured parts.
    /// </summary>
    public string Address1 { get; set; }
    public string Address2 { get; set; }
    public string SubDistrictCode { get; set; }
    public string DistrictCode { get; set; }
    public string ProvinceCode { get; set; }
    public string PostCode { get; set; }
}
