namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// Integration module ids, as numeric strings.
/// </summary>
public static class Modules
{
    public static string Webhook { get; set; } = "5";
}
