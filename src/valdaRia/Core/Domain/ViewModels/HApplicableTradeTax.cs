/*
 * Tax with currency: type, rate, basis and amount as text, plus IsIncludeVat, which is false
 * unless set.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class HApplicableTradeTax
{
    public string CurrencyCode { get; set; }
    public string TypeCode { get; set; }
    public string CalculatedRate { get; set; }
    public string BasisAmount { get; set; }
    public string CalculatedAmount { get; set; }
    public bool IsIncludeVat { get; set; }
}
