using System.Net.Http.Json;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Services;

/// <summary>
/// Signs in to Business Central with the scenario's client credentials (named client
/// "D365AuthClient"); null when the sign-in is refused.
/// </summary>
public class D365IntegrationScenarioService(IHttpClientFactory httpClientFactory) : ID365IntegrationScenarioService
{
    public async Task<D365AuthResponseModel> GetAccessTokenAsync(D365IntegrationScenario scenario)
    {
        var response = await httpClientFactory.CreateClient("D365AuthClient").PostAsync("oauth2/v2.0/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = scenario.ClientId,
            ["client_secret"] = scenario.ClientSecret,
            ["scope"] = "https://api.businesscentral.dynamics.com/.default"
        }));
        return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<D365AuthResponseModel>() : null;
    }
}
