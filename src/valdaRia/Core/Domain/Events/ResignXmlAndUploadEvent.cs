using EventBus.Events;

namespace valdaRia.Core.Domain.Events;

/// <summary>
/// Asks for the stored XML of one document to be signed again and uploaded.
/// </summary>
public class ResignXmlAndUploadEvent : IntegrationEvent
{
    public string ETaxNo { get; set; }
    public string DocumentNo { get; set; }
    public string CompanyCode { get; set; }
    public string XmlPath { get; set; }
}
