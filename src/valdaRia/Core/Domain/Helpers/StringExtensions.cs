namespace valdaRia.Core.Domain.Helpers;

public static class StringExtensions
{
    /// <summary>
    /// The first <paramref name="length"/> characters; a null or shorter string is returned as it is.
    /// </summary>
    public static string SliceString(this string s, int length)
    {
        if (s == null || s.Length <= length)
        {
            return s;
        }

        return s.Substring(0, length);
    }
}
