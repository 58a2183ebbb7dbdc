namespace valdaRia.Core.Generator.ViewModels.PrintNet;

/// <summary>
/// Print Net Version to use
/// </summary>
public enum PrintNetVersion
{
    V8,
    V7,
    V5,
    /// <summary>
    /// Alias of V8, so Latest and V8 compare equal and share one number.
    /// </summary>
    Latest = V8
}
