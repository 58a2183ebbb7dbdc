/*
 * Turns one integration module, given by its numeric id, on or off.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class IntegrationModuleDetailSetting
{
    public int ModuleId { get; set; }
    public bool IsActive { get; set; }
}
