/*
 * Tax of one line: type code, rate, basis and amount, all as text.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class DApplicableTradeTax
{
    public string TypeCode { get; set; }
    public string CalculatedRate { get; set; }
    public string BasisAmount { get; set; }
    public string CalculatedAmount { get; set; }
}
