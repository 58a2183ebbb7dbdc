namespace valdaRia.Domain.Core.Models;

public class RunningNumberSetting
{
    public string DocumentCode { get; set; }
    public int RunningType { get; set; }
    public string Prefix { get; set; }
    public int SuffixSize { get; set; }
    public int StartNumber { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateCreated { get; set; }
}
