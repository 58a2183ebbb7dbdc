using System.Text;

namespace valdaRia.Domain.Core.Extensions;

public static class StringBuilderExtensions
{
    /// <summary>
    /// The builder's text with every line break written as CR LF.
    /// </summary>
    public static string ToStringCrLf(this StringBuilder sb)
    {
        return sb.ToString().Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
    }
}
