using System.Text;
using System.Text.RegularExpressions;

namespace valdaRia.Core.Domain.Helpers;

public static partial class StringFormatHelper
{
    private const string InvalidFileNameChars = "\\/:*?\"<>|";

    [GeneratedRegex(@"^[A-Za-z]+(\.[A-Za-z]+)*$")]
    private static partial Regex FieldPath();

    [GeneratedRegex(@"(?<=[a-z0-9])(?=[A-Z])")]
    private static partial Regex WordBoundary();

    /// <summary>
    /// Replaces characters that are not allowed in a Windows or Unix file name with '_'.
    /// </summary>
    public static string ToSafeFileName(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return s;
        }

        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            sb.Append(char.IsControl(c) || InvalidFileNameChars.Contains(c) ? '_' : c);
        }

        return sb.ToString().Trim();
    }

    /// <summary>
    /// Turns one part of a validation message into text for the spreadsheet feedback. A header
    /// part that is a field path such as "ApplicableTradeTax.TypeCode" becomes
    /// "Applicable Trade Tax Type Code"; any other header part gives null. A message part is
    /// returned trimmed.
    /// </summary>
    public static string GetExcelErrorMessage(string text, bool isHeader)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var value = text.Trim();
        if (!isHeader)
        {
            return value;
        }

        if (!FieldPath().IsMatch(value))
        {
            return null;
        }

        var parts = value.Split('.');
        if (parts.Length > 1 && parts[0] == "Header")
        {
            parts = parts[1..];
        }

        return string.Join(' ', parts.Select(it => WordBoundary().Replace(it, " ")));
    }
}
