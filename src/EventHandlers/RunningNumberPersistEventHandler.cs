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
        /// StartAt is one less than the last number issued; the repository takes the number to
        /// start at, so the stored end number moves up to the number issued.
        /// </summary>
        public async Task Handle(RunningNumberPersistEvent @event)
        {
            await _repo.IncrementEndNumberAsync(@event.CompanyCode, @event.DocumentCode, @event.StartAt + 1);
        }
    }
}
