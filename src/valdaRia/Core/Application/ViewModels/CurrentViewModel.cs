/*
 * Holds a company's code, name and tax id, an active flag and two integer ids as settable
 * properties.
 */
namespace valdaRia.Core.Application.ViewModels;

public class CurrentViewModel
{
    public string CompanyCode { get; set; }
    public string CompanyName { get; set; }
    public string TaxId { get; set; }
    public bool IsActive { get; set; }
    public int CreateEnvId { get; set; }
    public int RefClientId { get; set; }
}
