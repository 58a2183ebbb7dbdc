/*
 * One import batch: source file name, optional cycle date, delivery groups, header, delivery
 * settings and job id.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class DataImportModel : IDataImportModel
{
    public string InputFileName { get; set; }
    public DateTime? DateCycle { get; set; }
    public List<DeliveryModel> DeliveryModels { get; set; } = new();
    public Header Header { get; set; }
    public DeliveryInfo DeliveryInfo { get; set; }
    public long JobTaskID { get; set; }
}
