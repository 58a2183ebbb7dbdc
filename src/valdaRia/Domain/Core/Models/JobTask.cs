/*
 * A job for a company and product, carrying EtaxNo, a file count, a status, success and failure
 * counts, an error message and a report date. Its Id is the key by EF Core convention.
 */
#nullable disable

using valdaRia.Core.Domain.Models.Enums;

namespace valdaRia.Domain.Core.Models;

public class JobTask
{
    public long Id { get; set; }
    public string EtaxNo { get; set; }
    public string CompanyCode { get; set; }
    public string ProductCode { get; set; }
    public int CountFile { get; set; }
    public JobStatus JobStatus { get; set; }
    public DateTime DateCreated { get; set; }
    public int CountSuccess { get; set; }
    public int CountFail { get; set; }
    public string ErrorMessage { get; set; }
    public DateTime? DateReport { get; set; }
}
