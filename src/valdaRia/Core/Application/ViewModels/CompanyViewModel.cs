/*
 * Carries a company's code and name as two settable strings.
 */
namespace valdaRia.Core.Application.ViewModels;

public class CompanyViewModel
{
    public string Code { get; set; }
    public string Name { get; set; }
}
