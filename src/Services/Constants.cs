using System.Text.RegularExpressions;

namespace valdaRia.Core.Generator.Services;

/// <summary>
/// Declared in this namespace because the name Constants alone would otherwise bind to the
/// namespace valdaRia.Core.Generator.Constants.
/// </summary>
public static partial class Constants
{
    /// <summary>
    /// Leading and trailing whitespace of a Schematron message.
    /// </summary>
    [GeneratedRegex(@"^\s+|\s+$")]
    public static partial Regex GetWhitespacePattern();
}
