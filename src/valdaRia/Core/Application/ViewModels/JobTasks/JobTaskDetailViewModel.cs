/*
 * Holds optional start and finish times and four nullable integer status codes, so any of them can
 * stay null.
 */
namespace valdaRia.Core.Application.ViewModels.JobTasks;

public class JobTaskDetailViewModel
{
    public DateTime? DateStart { get; set; }
    public DateTime? DateFinish { get; set; }
    public int? DeliveryStatus { get; set; }
    public int? PdfStatus { get; set; }
    public int? XmlStatus { get; set; }
    public int? TransferRdStatus { get; set; }
}
