namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Platform settings come both as an object (PlatFormSetting) and as JSON text (JsonPlatformSetting).
/// </summary>
public class IntegrationDetailSettingDto
{
    public bool IsActive { get; set; }
    public PlatformSettingViewModel PlatFormSetting { get; set; }
    public string JsonPlatformSetting { get; set; }
    public List<IntegrationModuleDetailSetting> IntegrationModuleDetailSettings { get; set; }
}
