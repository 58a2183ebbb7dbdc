/*
 * Numbering rule for a company's document code: a running type, a prefix, a suffix size, a start
 * number, the EndNumber value, an active flag and a creation date. Id is the key by convention.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class RunningNumberSetting
{
    public int Id { get; set; }
    public string CompanyCode { get; set; }
    public string DocumentCode { get; set; }
    public int RunningType { get; set; }
    public string Prefix { get; set; }
    public int SuffixSize { get; set; }
    public int StartNumber { get; set; }
    /// <summary>
    /// The last number issued.
    /// </summary>
    public int EndNumber { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateCreated { get; set; }
}
