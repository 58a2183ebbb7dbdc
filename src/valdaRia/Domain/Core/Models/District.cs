/*
 * District keyed by DistrictCode, with a name, an English name and its Province, linked through
 * ProvinceCode.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class District
{
    public string DistrictCode { get; set; }
    public string DistrictName { get; set; }
    public string DistrictNameEn { get; set; }
    public string ProvinceCode { get; set; }
    public Province ProvinceCodeNavigation { get; set; }
}
