/*
 * Buyer party: id, name, tax id with its scheme, phone, and the address both as lines
 * (AddressLine1/2, Line3 to Line5) and as parts.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class HBuyerTradeParty
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string TaxId { get; set; }
    public string TaxIdSchemeId { get; set; }
    public string Postcode { get; set; }
    public string BuildingName { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string Line3 { get; set; }
    public string Line4 { get; set; }
    public string Line5 { get; set; }
    public string StreetName { get; set; }
    public string CityName { get; set; }
    public string CitySubDivisionName { get; set; }
    public string CountryId { get; set; }
    public string CountrySubDivisionName { get; set; }
    public string BuildingNumber { get; set; }
    public string PhoneNumber { get; set; }
    /// <summary>
    /// Alley, Village, VillageNo and Street match in name the parts of AddressGeneratorModel,
    /// except VillageNo for VillageNumber; StreetName is a separate member.
    /// </summary>
    public string Alley { get; set; }
    public string Village { get; set; }
    public string VillageNo { get; set; }
    public string Street { get; set; }
}
