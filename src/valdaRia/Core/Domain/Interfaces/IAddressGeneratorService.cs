/*
 * Builds address text asynchronously, from an AddressGeneratorModel or from a buyer trade party,
 * in the given language type, with optional cancellation.
 */
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Domain.Interfaces;

public interface IAddressGeneratorService
{
    Task<string> GenerateAddressAsync(AddressGeneratorModel addressModel, string languageType, CancellationToken cancellationToken = default);
    Task<string> GenerateBuyerAddressAsync(HBuyerTradeParty buyerAddressModel, string languageType, CancellationToken cancellationToken = default);
}
