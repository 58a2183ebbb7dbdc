/*
 * Holds string constants whose values equal their names, so the tag text matches the identifier.
 */
namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// Exceptionless tags.
/// </summary>
public static class LogTagGroup
{
    public const string D365BCEventConsumer = "D365BCEventConsumer";
    public const string FlowAccountEventConsumer = "FlowAccountEventConsumer";
    public const string ExcelImport = "ExcelImport";
    public const string SendJsonFromModal = "SendJsonFromModal";
}
