/*
 * Province keyed by ProvinceCode, with a name and an English name.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class Province
{
    public string ProvinceCode { get; set; }
    public string ProvinceName { get; set; }
    public string ProvinceNameEn { get; set; }
}
