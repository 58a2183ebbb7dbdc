/*
 * One document line: product, tax, allowance, line totals, fifty custom slots and a list of
 * custom-only sub-details.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class Detail
{
    public DIncludedSupplyChainTradeLineItem IncludedSupplyChainTradeLineItem { get; set; }
    public DApplicableTradeTax ApplicableTradeTax { get; set; }
    public DSpecifiedTradeAllowance SpecifiedTradeAllowance { get; set; }
    public DSpecifiedTradeSettlementMonetarySummation SpecifiedTradeSettlementMonetarySummation { get; set; }
    public DCustom Custom { get; set; }
    public List<DCustom> SubDetails { get; set; }
}
