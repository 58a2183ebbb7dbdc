using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class D365IntegrationScenarioRepository(ValdaRiaDbContext db) : ID365IntegrationScenarioRepository
{
    public Task<D365IntegrationScenario> GetBySubscription(string subscriptionId, string clientState) =>
        db.D365IntegrationScenarios.AsNoTracking().FirstOrDefaultAsync(s => s.SubscriptionId == subscriptionId && s.ClientState == clientState);
}
