/*
 * Tests the address lookups of IETaxGoService against rows written straight into
 * ValdaRiaDbContext. The first test seeds one province, one district, two subdistricts and two
 * post codes. It then walks down from province to post code, feeding each call the code the
 * previous one returned. The theory checks that each child lookup returns an empty list for a code
 * no row has.
 */
using Microsoft.Extensions.DependencyInjection;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Models;
using Xunit;

namespace valdaRia.Core.Generator.Tests;

[Collection("host")]
public class AddressLookupTests(HostFixture host)
{
    [Fact]
    public async Task Lookups_CascadeFromProvinceToPostCodes()
    {
        using var scope = host.Services.CreateScope();
        // The random 8-character suffix keeps these codes apart from rows that other tests on the
        // same host add, e.g. P1a2b3c4d and D1a2b3c4d. That is why the district lookup can be
        // expected to return exactly one row.
        var code = Guid.NewGuid().ToString("N")[..8];
        var db = scope.ServiceProvider.GetRequiredService<ValdaRiaDbContext>();
        db.Provinces.Add(new Province { ProvinceCode = $"P{code}", ProvinceName = "กรุงเทพมหานคร", ProvinceNameEn = "Bangkok" });
        db.Districts.Add(new District { DistrictCode = $"D{code}", DistrictName = "พระนคร", ProvinceCode = $"P{code}" });
        db.SubDistricts.AddRange(new SubDistrict { SubDistrictCode = $"S{code}", SubDistrictName = "พระบรมมหาราชวัง", DistrictCode = $"D{code}" },
            new SubDistrict { SubDistrictCode = $"T{code}", SubDistrictName = "วังบูรพาภิรมย์", DistrictCode = $"D{code}" });
        db.Posts.AddRange(new Post { PostCode = "10200", SubDistrictCode = $"S{code}" }, new Post { PostCode = "10201", SubDistrictCode = $"S{code}" });
        await db.SaveChangesAsync();
        var service = scope.ServiceProvider.GetRequiredService<IETaxGoService>();

        // GetProvinces returns the provinces of all tests, so the seeded one is picked out by its
        // code.
        var province = Assert.Single(await service.GetProvinces(), p => p.ProvinceCode == $"P{code}");
        var district = Assert.Single(await service.GetDistricts(province.ProvinceCode));
        var subDistricts = await service.GetSubDistricts(district.DistrictCode);
        var posts = await service.GetPosts(subDistricts[0].SubDistrictCode);

        Assert.Equal(("Bangkok", "พระนคร"), (province.ProvinceNameEn, district.DistrictName));
        // The assertions require S before T and 10200 before 10201, so they also fix the order the
        // lookups return rows in.
        Assert.Equal([$"S{code}", $"T{code}"], subDistricts.Select(s => s.SubDistrictCode));
        Assert.Equal(["10200", "10201"], posts.Select(p => p.PostCode));
    }

    [Theory]
    [InlineData("districts")]
    [InlineData("subDistricts")]
    [InlineData("posts")]
    public async Task Lookups_OfAnUnknownCode_AreEmpty(string lookup)
    {
        using var scope = host.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<IETaxGoService>();
        // Typing the result as IEnumerable<object> lets the three lookups, whose element types
        // differ, share one Assert.Empty.
        IEnumerable<object> result = lookup switch
        {
            "districts" => await service.GetDistricts("unknown"),
            "subDistricts" => await service.GetSubDistricts("unknown"),
            _ => await service.GetPosts("unknown"),
        };
        Assert.Empty(result);
    }
}
