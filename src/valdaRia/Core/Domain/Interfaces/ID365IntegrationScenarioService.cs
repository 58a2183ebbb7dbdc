/*
 * Gets an access token response for a given D365IntegrationScenario.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ID365IntegrationScenarioService
{
    Task<D365AuthResponseModel> GetAccessTokenAsync(D365IntegrationScenario scenario);
}
