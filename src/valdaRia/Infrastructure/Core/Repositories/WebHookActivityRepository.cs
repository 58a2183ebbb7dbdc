using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class WebHookActivityRepository(ValdaRiaDbContext context) : IWebHookActivityRepository
{
    public async Task AddAsync(WebHookActivity activity)
    {
        context.WebHookActivities.Add(activity);
        await context.SaveChangesAsync();
    }
}
