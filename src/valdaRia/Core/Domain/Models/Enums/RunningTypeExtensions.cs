namespace valdaRia.Core.Domain.Models.Enums;

public static class RunningTypeExtensions
{
    /// <summary>
    /// The running number: the prefix followed by the sequence.
    /// </summary>
    public static string FormatNumber(this RunningType type, string prefix, string sequence, DateTime date)
        => $"{prefix}{sequence}";

    public static IEnumerable<RunningType> GetAllTypes() => Enum.GetValues<RunningType>();
}
