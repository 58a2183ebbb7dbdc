/*
 * Result of a batch check; it starts unsuccessful with no reason until a caller sets them.
 */
namespace valdaRia.Core.Generator.ViewModels;

public class CheckBatchResponse
{
    public CheckBatchResponse()
    {
        IsSuccess = false;
        Reason = null;
    }

    public bool IsSuccess { get; set; }
    public string Reason { get; set; }
}
