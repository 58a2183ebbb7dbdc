/*
 * Line totals before and including tax, plus the tax total, all as text.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class DSpecifiedTradeSettlementMonetarySummation
{
    public string TaxTotalAmount { get; set; }
    public string NetLineTotalAmount { get; set; }
    public string NetIncludingTaxesLineTotalAmount { get; set; }
}
