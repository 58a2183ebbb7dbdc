/*
 * An integration event that names one document by eTax number, document number and company code,
 * together with a webhook event type.
 */
using EventBus.Events;
using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Core.Domain.Events;

public class WebhookNotificationEvent : IntegrationEvent
{
    /// <summary>
    /// Stores all four arguments as given, with no null or empty checks, and the public setters
    /// still allow later changes.
    /// </summary>
    public WebhookNotificationEvent(string eTaxNo, string documentNo, string companyCode, WebhookEventType eventType)
    {
        ETaxNo = eTaxNo;
        DocumentNo = documentNo;
        CompanyCode = companyCode;
        EventType = eventType;
    }

    public string ETaxNo { get; set; }
    public string DocumentNo { get; set; }
    public string CompanyCode { get; set; }
    public WebhookEventType EventType { get; set; }
}
