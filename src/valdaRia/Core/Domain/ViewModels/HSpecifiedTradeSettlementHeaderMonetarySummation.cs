/*
 * Header totals, each held as a string; nothing here checks that they agree, for example that the
 * line total plus charges matches the grand total.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class HSpecifiedTradeSettlementHeaderMonetarySummation
{
    public string OriginalInformationAmount { get; set; }
    public string LineTotalAmount { get; set; }
    public string DifferenceSalesInformationAmount { get; set; }
    public string AllowanceTotalAmount { get; set; }
    public string ChargeTotalAmount { get; set; }
    public string TaxBasisTotalAmount { get; set; }
    public string TaxTotalAmount { get; set; }
    public string GrandTotalAmount { get; set; }
}
