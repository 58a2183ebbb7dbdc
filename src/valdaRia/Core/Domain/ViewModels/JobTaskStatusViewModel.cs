/*
 * Carries a job task's new status as a number, together with the name of whoever changed it.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class JobTaskStatusViewModel
{
    public long JobTaskID { get; set; }
    public int JobTaskStatus { get; set; }
    public string ModifiedBy { get; set; }
}
