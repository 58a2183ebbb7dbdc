/*
 * Integer status ids that are stored in the jobs' status fields and cast back to this enum.
 */
namespace valdaRia.Core.Domain.Models.Enums;

/// <summary>
/// Job and job-detail status ids (JobTask.JobStatus, JobTaskDetail.StatusId).
/// </summary>
public enum JobStatus
{
    /// <summary>
    /// The values 1 to 6 are waiting states and 7 to 12 are error states; each error sits six above
    /// its waiting state, e.g. WaitingPdfGeneration 4 and ErrorPdfGeneration 10, and 13 is
    /// Completed.
    /// </summary>
    WaitingJsonSchemaValidation = 1,
    WaitingXmlGeneration = 2,
    WaitingXmlSignature = 3,
    WaitingPdfGeneration = 4,
    WaitingPdfSignature = 5,
    WaitingTransferToOutbox = 6,
    ErrorJsonSchemaValidation = 7,
    ErrorXmlValidation = 8,
    ErrorSignXml = 9,
    ErrorPdfGeneration = 10,
    ErrorPdfSignature = 11,
    ErrorTransferToOutbox = 12,
    Completed = 13
}
