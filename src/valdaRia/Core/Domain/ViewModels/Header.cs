/*
 * Groups the parts of a document header.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class Header
{
    public HExchangedDocument ExchangedDocument { get; set; }
    public HSellerTradeParty SellerTradeParty { get; set; }
    public HBuyerTradeParty BuyerTradeParty { get; set; }
    /// <summary>
    /// AdditionalReferencedDocument and SpecifiedTradeCharge start as empty objects, while the
    /// other parts stay null until set, so readers must check those parts for null.
    /// </summary>
    public HAdditionalReferencedDocument AdditionalReferencedDocument { get; set; } = new();
    public HApplicableTradeTax ApplicableTradeTax { get; set; }
    public HSpecifiedTradeAllowance SpecifiedTradeAllowance { get; set; }
    public HSpecifiedTradeCharge SpecifiedTradeCharge { get; set; } = new();
    public HSpecifiedTradeSettlementHeaderMonetarySummation SpecifiedTradeSettlementHeaderMonetarySummation { get; set; }
    public HCustom Custom { get; set; }
}
