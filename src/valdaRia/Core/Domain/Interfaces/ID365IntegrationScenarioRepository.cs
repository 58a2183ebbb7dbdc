/*
 * Finds a D365IntegrationScenario that matches a subscription id and client state.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ID365IntegrationScenarioRepository
{
    Task<D365IntegrationScenario> GetBySubscription(string subscriptionId, string clientState);
}
