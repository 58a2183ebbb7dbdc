namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// Ids of Configuration rows.
/// </summary>
public enum ConfigType
{
    DocOne = 1,
    DocSignEndpoint = 3,
    DocSignPdfTimestampServer = 4,
    BatchSizeWorker = 5,
    MaxWorker = 6,
    QueueRetry = 7,
    FlowAccountConsumerEvent_PageSize = 8
}
