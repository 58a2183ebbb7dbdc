namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// Values of RunningNumberSetting.RunningType.
/// </summary>
public enum RunningType
{
}
