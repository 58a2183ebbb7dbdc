using EventBus.Abstractions;
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Generator.Interfaces;

namespace valdaRia.Core.Domain.EventHandlers;

/// <summary>
/// Generates the documents of a queued import.
/// </summary>
public class GenerateDocumenEventHandler : IIntegrationEventHandler<GenerateDocumentEvent>
{
    private readonly IGeneratorService generatorService;

    public GenerateDocumenEventHandler(IGeneratorService generatorService)
    {
        this.generatorService = generatorService;
    }

    public Task Handle(GenerateDocumentEvent @event)
    {
        return generatorService.Generate(@event.Data, fromQueue: true);
    }
}
