/*
 * Holds the counts from importing one file; #nullable disable keeps its string properties free of
 * nullable warnings.
 */
#nullable disable

namespace valdaRia.Core.Domain.Models;

public class FileImportHistory
{
    public string FileName { get; set; }
    public string InputFileName { get; set; }
    public string FileExtension { get; set; }
    public string CompanyCode { get; set; }
    public int TotalRecord { get; set; }
    public int SuccessQty { get; set; }
    public int FailQty { get; set; }
    public int CoinUsed { get; set; }
}
