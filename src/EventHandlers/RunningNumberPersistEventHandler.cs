using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Generator.Events;
using EventBus.Abstractions;

namespace valdaRia.Core.Generator.EventHandlers
{
    /// <summary>
    /// Persists a running number for a company's document code.
    /// </summary>
    public class RunningNumberPersistEventHandler : IIntegrationEventHandler<RunningNumberPersistEvent>
    {
        private readonly IRunningNumberSettingRepository _repo;
        public RunningNumberPersistEventHandler(IRunningNumberSettingRepository repo) => _repo = repo;

        /// <summary>
        /// StartAt is passed to the repository unchanged; what it means for the stored end number
        /// is decided there.
        /// </summary>
        public async Task Handle(RunningNumberPersistEvent @event)
        {
            await _repo.IncrementEndNumberAsync(@event.CompanyCode, @event.DocumentCode, @event.StartAt);
        }
    }
}
