namespace valdaRia.Domain.Core.StringUtils;

public static class StringExtensions
{
    /// <summary>
    /// True for a UNC share path such as \\server\share\file or //server/share/file.
    /// </summary>
    public static bool IsUncPath(this string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        return path.StartsWith(@"\\", StringComparison.Ordinal) || path.StartsWith("//", StringComparison.Ordinal);
    }
}
