using EventBus.Events;
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Domain.Events;

/// <summary>
/// Asks for the documents of one import to be generated.
/// </summary>
public class GenerateDocumentEvent : IntegrationEvent
{
    public GenerateDocumentEvent(DataImportModel data) => Data = data;

    public DataImportModel Data { get; set; }
}
