// Stand-in for the ZonedDateTime library (not served by any registry): the current time in Thailand.
namespace ZonedDateTime;

public static class ZonedDateTimeHelper
{
    private static readonly TimeZoneInfo ThailandZone = FindThailandZone();

    /// <summary>The current wall-clock time in Thailand (Asia/Bangkok, UTC+7).</summary>
    public static DateTime Now => TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, ThailandZone);

    private static TimeZoneInfo FindThailandZone()
    {
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById("Asia/Bangkok");
        }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            return TimeZoneInfo.CreateCustomTimeZone("UTC+07", TimeSpan.FromHours(7), "UTC+07", "UTC+07");
        }
    }
}
