using MediatR;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Infrastructure.Core.Bus;

/// <summary>
/// Sends commands in process through MediatR to the handler registered for them.
/// </summary>
public class InMemoryBus : IMediatorHandler
{
    private readonly IMediator mediator;

    public InMemoryBus(IMediator mediator)
    {
        this.mediator = mediator;
    }

    public Task<bool> SendCommand<T>(T command) where T : Command
    {
        return mediator.Send(command);
    }
}
