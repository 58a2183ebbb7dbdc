namespace valdaRia.Core.Generator.ViewModels.PrintNet;

/// <summary>
/// PNetParameter Type
/// </summary>
public enum PNetParameterType
{
    /// <summary>
    /// File Input
    /// </summary>
    Input,

    /// <summary>
    /// File/Output PDF
    /// </summary>
    Output,

    /// <summary>
    /// Simple File Output
    /// </summary>
    TextOutput,

    /// <summary>
    /// Other Command Input
    /// </summary>
    OtherInputParam,
}
