using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;

namespace valdaRia.Core.Generator.Services
{
    public partial class ConvertorService : IConvertorService
    {
        /// <summary>
        /// Fills the PDF model of one document: the seller's logo from its company profile, the
        /// seller and buyer addresses and the phrases in the chosen language, and line item names
        /// with zero-width spaces between Thai words so they can break.
        /// </summary>
        public async Task<PdfGenModel> ConvertToPdf(Document data, string languageType)
        {
            var seller = data.Header.SellerTradeParty;
            var profile = (await companyProfileService.GetAllCompanyProfile()).FirstOrDefault(it => it.TaxId + it.BranchCode == seller.TaxId);

            foreach (var detail in data.Details)
            {
                detail.IncludedSupplyChainTradeLineItem.Name = await reportPdfService.AddZeroWidthSpaceAsync(detail.IncludedSupplyChainTradeLineItem.Name);
            }

            return new PdfGenModel
            {
                Document = data,
                LanguageType = languageType,
                Logo = profile == null ? null : await logoService.GetLogoBase64ByCompanyProfile(profile),
                SellerAddress = await addressGeneratorService.GenerateAddressAsync(new AddressGeneratorModel
                {
                    BuildingNumber = seller.BuildingNumber,
                    BuildingName = seller.BuildingName,
                    Street = seller.StreetName,
                    Address1 = seller.AddressLine1,
                    Address2 = seller.AddressLine2,
                    SubDistrictCode = seller.CitySubDivisionName,
                    DistrictCode = seller.CityName,
                    ProvinceCode = seller.CountrySubDivisionName,
                    PostCode = seller.Postcode
                }, languageType),
                BuyerAddress = await addressGeneratorService.GenerateBuyerAddressAsync(data.Header.BuyerTradeParty, languageType),
                Phrase = localizationService.GetLocalization()
            };
        }
    }
}
