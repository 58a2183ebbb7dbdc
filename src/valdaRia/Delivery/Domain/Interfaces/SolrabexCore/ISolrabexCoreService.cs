/*
 * Fetches the list of webhook integration settings.
 */
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Delivery.Domain.Interfaces.SolrabexCore;

public interface ISolrabexCoreService
{
    Task<List<IntegrationSettingViewModel>> GetWebhookSettingsAsync();
}
