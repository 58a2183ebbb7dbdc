/*
 * Appends text to a builder only when it is neither null nor blank, with a leading space by
 * default, so a missing address part adds nothing.
 */
using System.Text;

namespace valdaRia.Core.Generator.Extensions;

public static class StringBuilderExtension
{
    public static void SetAddressLine(this StringBuilder stringBuilder, string? text, bool insertWhiteSpace = true)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            if (insertWhiteSpace)
            {
                stringBuilder.Append(' ');
            }

            stringBuilder.Append(text);
        }
    }
}
