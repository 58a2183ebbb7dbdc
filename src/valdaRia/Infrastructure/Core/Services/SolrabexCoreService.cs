using System.Net.Http.Json;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Delivery.Domain.Interfaces.SolrabexCore;

namespace valdaRia.Infrastructure.Core.Services;

/// <summary>The core service's integration settings, read over its named HTTP client.</summary>
public class SolrabexCoreService(IHttpClientFactory httpClientFactory) : ISolrabexCoreService
{
    public async Task<List<IntegrationSettingViewModel>> GetWebhookSettingsAsync() =>
        await httpClientFactory.CreateClient("SolrabexCoreClient").GetFromJsonAsync<List<IntegrationSettingViewModel>>("integration-settings/webhook");
}
