namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// Values of RunningNumberSetting.RunningType.
/// </summary>
public enum RunningType
{
    /// <summary>
    /// One sequence that runs on, never reset.
    /// </summary>
    Continuous = 1
}
