namespace valdaRia.Core.Domain.Interfaces;

/// <summary>
/// Work run once when the service starts.
/// </summary>
public interface IRunOnServiceStartup
{
    Task RunAsync();
}
