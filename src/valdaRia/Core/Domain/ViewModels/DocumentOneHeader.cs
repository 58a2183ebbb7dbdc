/*
 * Document bundled with its own delivery settings; Details stays null until set.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class DocumentOneHeader
{
    public string Remark { get; set; }
    public Header Header { get; set; }
    public List<Detail> Details { get; set; }
    public DeliveryInfo DeliveryInfo { get; set; }
}
