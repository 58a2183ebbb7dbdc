/*
 * Log of one request: EtaxNo, action, raw data text, a nullable batch flag and a message.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class RequestLog
{
    public long Id { get; set; }
    public string EtaxNo { get; set; }
    public string Action { get; set; }
    public string RawData { get; set; }
    public bool? IsBatch { get; set; }
    public string Message { get; set; }
}
