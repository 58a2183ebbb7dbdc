// Stand-in for TKSLibrary (not served by any registry): fixed cultures for formatting.
using System.Globalization;

namespace TKSLibrary;

public static class CultureInfoHelper
{
    /// <summary>English (United States), Gregorian calendar, whatever the machine's culture is.</summary>
    public static CultureInfo CultureInfoEN { get; } = CultureInfo.ReadOnly(new CultureInfo("en-US"));
}
