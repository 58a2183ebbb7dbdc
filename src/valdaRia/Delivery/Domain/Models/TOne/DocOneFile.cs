/*
 * Row for one archived file: its DocOne id, customer and product codes, cycle date, three ids,
 * account and file location; nullable warnings are off.
 */
#nullable disable

namespace valdaRia.Delivery.Domain.Models.TOne;

public class DocOneFile
{
    public long Id { get; set; }
    public int DocId { get; set; }
    public string CustomerCode { get; set; }
    public string ProductCode { get; set; }
    public DateTime DateCycle { get; set; }
    public string Id1 { get; set; }
    public string Id2 { get; set; }
    public string Id3 { get; set; }
    public string AccountName { get; set; }
    public string FileName { get; set; }
    public string AbsolutePath { get; set; }
}
