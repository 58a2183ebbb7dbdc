/*
 * Integration event for uploading an ebXML document, identified by its e-Tax number and document
 * number, with two boolean flags.
 */
using EventBus.Events;

namespace valdaRia.Delivery.Domain.IntegrationEvents;

public class UploadEbXmlIntegrationEvent : IntegrationEvent
{
    /// <summary>
    /// The flag parameters have the same names as the properties, so the assignments need "this."
    /// to reach the properties.
    /// </summary>
    public UploadEbXmlIntegrationEvent(string etaxNo, string documentNo, bool HasNotifyCloudFlare, bool HasRedirectUploadEvent)
    {
        ETaxNo = etaxNo;
        DocumentNo = documentNo;
        this.HasNotifyCloudFlare = HasNotifyCloudFlare;
        this.HasRedirectUploadEvent = HasRedirectUploadEvent;
    }

    public string ETaxNo { get; set; }
    public string DocumentNo { get; set; }
    public bool HasNotifyCloudFlare { get; set; }
    public bool HasRedirectUploadEvent { get; set; }
}
