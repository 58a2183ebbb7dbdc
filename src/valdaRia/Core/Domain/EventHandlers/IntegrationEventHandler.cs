using EventBus.Abstractions;
using Microsoft.Extensions.DependencyInjection;

namespace valdaRia.Core.Domain.EventHandlers;

/// <summary>
/// Base of event handlers that publish further events or resolve services from their own scope.
/// </summary>
public abstract class IntegrationEventHandler : IDisposable
{
    protected IntegrationEventHandler(IEventBus eventBus, IServiceScopeFactory serviceScopeFactory)
    {
        EventBus = eventBus;
        ServiceScope = serviceScopeFactory.CreateScope();
    }

    protected IEventBus EventBus { get; }
    protected IServiceScope ServiceScope { get; }

    public void Dispose()
    {
        ServiceScope.Dispose();
        GC.SuppressFinalize(this);
    }
}
