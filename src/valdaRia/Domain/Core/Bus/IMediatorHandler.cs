/*
 * Sends a command and returns the boolean outcome.
 */
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Domain.Core.Bus;

public interface IMediatorHandler
{
    Task<bool> SendCommand<T>(T command) where T : Command;
}
