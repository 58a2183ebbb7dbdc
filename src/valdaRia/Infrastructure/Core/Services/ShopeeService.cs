/*
 * Reads a shop's Shopee integration setting from the database and calls Shopee's order endpoints
 * through the named HTTP client. ToViewModel reshapes the stored row into the view model that
 * consumers read. The shop access token becomes the platform setting, and the e-tax request
 * setting is built from the company profile id and the document type. Both order calls put the
 * shop id and the escaped access token in the query string, and give null on any non-success
 * status.
 */
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Services;

/// <summary>
/// A shop's integration setting, and Shopee's order API (named client "ShopeeClient"); null when
/// the shop has no setting or Shopee refuses a call.
/// </summary>
public class ShopeeService(ValdaRiaDbContext db, IHttpClientFactory httpClientFactory) : IShopeeService
{
    public async Task<IntegrationSettingViewModel> GetShopeeIntegrationSettingAsync(long shopId)
    {
        // The row is read without tracking because it is only copied into a view model.
        var setting = await db.ShopeeIntegrationSettings.AsNoTracking().FirstOrDefaultAsync(s => s.ShopId == shopId);
        // A shop with no row gives null rather than an inactive setting.
        return setting == null ? null : ToViewModel(setting.IsActive, setting.CompanyProfileId, setting.DocumentType, new PlatformSettingViewModel { ShopAccessToken = setting.ShopAccessToken });
    }

    /// <summary>A platform's stored setting as the consumers read it: one detail setting holding the platform's own.</summary>
    internal static IntegrationSettingViewModel ToViewModel(bool isActive, string companyProfileId, string documentType, PlatformSettingViewModel platformSetting)
    {
        // The passed platform setting is changed in place. int.Parse throws on a company profile
        // id that is null or not a whole number, which fails the whole read; "12" gives
        // CompanyProfileId 12.
        platformSetting.EtaxInvoiceRequestSetting = new EtaxInvoiceRequestSetting { CompanyProfileId = int.Parse(companyProfileId), DocumentCode = documentType };
        return new IntegrationSettingViewModel
        {
            IsActive = isActive,
            IntegrationDetailSettings = [new IntegrationDetailSettingDto { IsActive = isActive, PlatFormSetting = platformSetting }]
        };
    }

    public async Task<ShopeeGetOrderDetail> GetOrderDetailAsync(List<string> orderSns, string accessToken, long shopId, IntegrationSettingViewModel setting)
    {
        // The order numbers are joined with commas and then escaped, so ["A1","B2"] goes out as
        // order_sn_list=A1%2CB2. The relative path needs the named client's base address.
        var response = await httpClientFactory.CreateClient("ShopeeClient").GetAsync(
            $"api/v2/order/get_order_detail?shop_id={shopId}&access_token={Uri.EscapeDataString(accessToken)}&order_sn_list={Uri.EscapeDataString(string.Join(",", orderSns))}" +
            "&response_optional_fields=item_list,recipient_address,pay_time,currency");
        // A success body is parsed with Newtonsoft.Json; any other status gives null without
        // reading the body.
        return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<ShopeeGetOrderDetail>(await response.Content.ReadAsStringAsync()) : null;
    }

    public async Task<ShopeeGetBuyerInvoiceInfo> GetBuyerInvoiceInfo(List<string> orderSns, string accessToken, long shopId, IntegrationSettingViewModel setting)
    {
        // Here the order numbers go in a JSON body, for example {"queries":[{"order_sn":"A1"}]},
        // and only the shop id and token stay in the query string.
        var response = await httpClientFactory.CreateClient("ShopeeClient").PostAsJsonAsync(
            $"api/v2/order/get_buyer_invoice_info?shop_id={shopId}&access_token={Uri.EscapeDataString(accessToken)}",
            new { queries = orderSns.Select(sn => new { order_sn = sn }) });
        // As with the order detail call, a refused call gives null.
        return response.IsSuccessStatusCode ? JsonConvert.DeserializeObject<ShopeeGetBuyerInvoiceInfo>(await response.Content.ReadAsStringAsync()) : null;
    }
}
