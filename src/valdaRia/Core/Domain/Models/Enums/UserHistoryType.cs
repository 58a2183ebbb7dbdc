namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// Where an import came from.
/// </summary>
public enum UserHistoryType
{
    Web,
    API,
    Import,
    Auto,
    FlowAccount,
    ShopeeWebhook,
    SystemIntegration
}
