/*
 * Builds printable postal addresses in English or Thai. The first line is assembled from optional
 * building, alley, village, village-number and street parts. The second line holds subdistrict,
 * district and province names looked up by code through the address repository, followed by the
 * postcode. GenerateAddressAsync and GenerateBuyerAddressAsync both pass their codes to
 * GenerateSecondaryAddressAsync, which makes three repository lookups per call. Only the exact
 * string "en-GB" selects English; any other language value produces Thai wording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.Interfaces.V2;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Generator.Services;

public class AddressGeneratorService : IAddressGeneratorService
{
    private readonly IAddressV2Repository _addressV2Repository;

    public AddressGeneratorService(IAddressV2Repository addressV2Repository)
    {
        _addressV2Repository = addressV2Repository;
    }

    /// <summary>
    /// Joins the non-blank parts with spaces in a fixed order. When every part is blank the join is
    /// empty and Address1 is returned instead. Example: BuildingNumber "12", Street "Main" and the
    /// rest blank, with en-GB, gives "12 Main Rd.".
    /// </summary>
    private static string GetAddressField(AddressGeneratorModel addressModel, string languageType)
    {
        // The labelled forms are built even for blank fields; the list below decides what to keep
        // by testing the raw field, not the formatted string.
        string alley = languageType == "en-GB" ? $"Soi {addressModel.Alley}" : $"ซอย{addressModel.Alley}";
        string village = languageType == "en-GB" ? $"{addressModel.Village} Village" : $"หมู่บ้าน{addressModel.Village}";
        string villageNumber = languageType == "en-GB" ? $"Moo {addressModel.VillageNumber}" : $"หมู่ที่ {addressModel.VillageNumber}";
        string street = languageType == "en-GB" ? $"{addressModel.Street} Rd." : $"ถนน{addressModel.Street}";

        var parts = new List<string>
        {
            string.IsNullOrWhiteSpace(addressModel.BuildingNumber) ? null : addressModel.BuildingNumber,
            string.IsNullOrWhiteSpace(addressModel.BuildingName) ? null : addressModel.BuildingName,
            string.IsNullOrWhiteSpace(addressModel.Alley) ? null : alley,
            string.IsNullOrWhiteSpace(addressModel.Village) ? null : village,
            string.IsNullOrWhiteSpace(addressModel.VillageNumber) ? null : villageNumber,
            string.IsNullOrWhiteSpace(addressModel.Street) ? null : street
        }.Where(part => part != null);

        string constructedAddress = string.Join(" ", parts);

        return string.IsNullOrWhiteSpace(constructedAddress) ? addressModel.Address1 : constructedAddress;
    }

    public async Task<string> GenerateAddressAsync(AddressGeneratorModel addressModel, string languageType, CancellationToken cancellationToken = default)
    {
        // A separator is always appended, so even a first line taken from Address1 ends in ", "
        // for English or a space for Thai.
        string address1 = GetAddressField(addressModel, languageType) + (languageType == "en-GB" ? ", " : " ");
        // Address2 is added only when non-blank, with the same separator; the newline below then
        // puts the locality on its own line.
        string address2 = string.IsNullOrWhiteSpace(addressModel.Address2) ? "" : addressModel.Address2 + (languageType == "en-GB" ? ", " : " ");

        string secondaryAddress = await GenerateSecondaryAddressAsync(
            addressModel.SubDistrictCode,
            addressModel.DistrictCode,
            addressModel.ProvinceCode,
            addressModel.PostCode,
            languageType,
            cancellationToken);

        return address1 + address2 + "\n" + secondaryAddress;
    }

    public async Task<string> GenerateBuyerAddressAsync(HBuyerTradeParty buyerAddressModel, string languageType, CancellationToken cancellationToken = default)
    {
        string secondaryAddress = await GenerateSecondaryAddressAsync(
            buyerAddressModel.CitySubDivisionName,
            buyerAddressModel.CityName,
            buyerAddressModel.CountrySubDivisionName,
            buyerAddressModel.Postcode,
            languageType,
            cancellationToken);
        // Unlike GenerateAddressAsync, AddressLine1 and the locality share one line joined by a
        // space. The buyer's CitySubDivisionName, CityName and CountrySubDivisionName are passed
        // in as the subdistrict, district and province codes.
        return buyerAddressModel.AddressLine1 + " " + secondaryAddress;
    }

    private async Task<string> GenerateSecondaryAddressAsync(string subdistrictCode, string districtCode, string provinceCode, string postCode, string languageType, CancellationToken cancellationToken)
    {
        // The three lookups run one after another, and each result is used directly in the name
        // formatting below.
        SubDistrict subdistrict = await _addressV2Repository.GetSubDistrictByCodeAsync(subdistrictCode, cancellationToken);
        District district = await _addressV2Repository.GetDistrictByCodeAsync(districtCode, cancellationToken);
        Province province = await _addressV2Repository.GetProvinceByCodeAsync(provinceCode, cancellationToken);

        // Province code "10" selects the alternate Thai terms for subdistrict and district; every
        // other code gets the default pair.
        string subdistrictTerm = provinceCode == "10" ? "แขวง" : "ตำบล";
        string districtTerm = provinceCode == "10" ? "เขต" : "อำเภอ";

        // In English each name carries a trailing comma, giving "SubEn, DistEn, ProvEn, postcode";
        // Thai names get a prefix term and no commas.
        string subdistrictName = languageType == "en-GB" ? $"{subdistrict.SubDistrictNameEn}," : $"{subdistrictTerm}{subdistrict.SubDistrictName}";
        string districtName = languageType == "en-GB" ? $"{district.DistrictNameEn}," : $"{districtTerm}{district.DistrictName}";
        string provinceName = languageType == "en-GB" ? $"{province.ProvinceNameEn}," : $"จังหวัด{province.ProvinceName}";

        // The postcode is inserted exactly as passed in and is not looked up.
        return $"{subdistrictName} {districtName} {provinceName} {postCode}";
    }
}
