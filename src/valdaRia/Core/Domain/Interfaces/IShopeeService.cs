/*
 * Shopee lookups: the integration setting by shop id, plus order details and buyer invoice info
 * for a list of order numbers, each taking an access token, shop id and setting.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Domain.Interfaces;

public interface IShopeeService
{
    Task<IntegrationSettingViewModel> GetShopeeIntegrationSettingAsync(long shopId);
    Task<ShopeeGetOrderDetail> GetOrderDetailAsync(List<string> orderSns, string accessToken, long shopId, IntegrationSettingViewModel setting);
    Task<ShopeeGetBuyerInvoiceInfo> GetBuyerInvoiceInfo(List<string> orderSns, string accessToken, long shopId, IntegrationSettingViewModel setting);
}
