/*
 * Sub-district keyed by SubDistrictCode, with a name, an English name and its District, linked
 * through DistrictCode.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class SubDistrict
{
    public string SubDistrictCode { get; set; }
    public string SubDistrictName { get; set; }
    public string SubDistrictNameEn { get; set; }
    public string DistrictCode { get; set; }
    public District DistrictCodeNavigation { get; set; }
}
