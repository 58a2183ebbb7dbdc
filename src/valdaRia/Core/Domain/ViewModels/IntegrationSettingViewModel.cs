/*
 * Overall integration switch with per-platform detail settings, each having its own flag.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class IntegrationSettingViewModel
{
    public bool IsActive { get; set; }
    public List<IntegrationDetailSettingDto> IntegrationDetailSettings { get; set; }
}
