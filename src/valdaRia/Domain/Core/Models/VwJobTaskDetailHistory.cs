/*
 * A history row of a job task detail: created and completed dates plus StatusId, EmailStatusId and
 * RdstatusId.
 */
namespace valdaRia.Domain.Core.Models;

public class VwJobTaskDetailHistory
{
    public DateTime DateCreated { get; set; }
    public DateTime? DateCompleted { get; set; }
    public int StatusId { get; set; }
    public int? EmailStatusId { get; set; }
    public int? RdstatusId { get; set; }
}
