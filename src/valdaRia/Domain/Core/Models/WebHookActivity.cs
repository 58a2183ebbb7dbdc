/*
 * One webhook call for a company's document: the target URL, the events as JSON text, an event
 * type, a retry counter, active and success flags and a creation date, keyed by Id by convention.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class WebHookActivity
{
    public long Id { get; set; }
    public string EtaxNo { get; set; }
    public string DocumentNo { get; set; }
    public string WebhookUrl { get; set; }
    public string CompanyCode { get; set; }
    public string EventsJson { get; set; }
    public string EventType { get; set; }
    public int RetryCount { get; set; }
    public bool IsActive { get; set; }
    public bool IsSuccess { get; set; }
    public DateTime DateCreated { get; set; }
}
