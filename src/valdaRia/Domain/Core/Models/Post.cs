/*
 * A post code within a sub-district; only the pair of codes is its key.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class Post
{
    public string PostCode { get; set; }
    public string SubDistrictCode { get; set; }
    public SubDistrict SubDistrictCodeNavigation { get; set; }
}
