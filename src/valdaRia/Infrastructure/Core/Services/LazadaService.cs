using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Services;

/// <summary>
/// A seller's integration setting, and Lazada's order and finance API (named client
/// "LazadaClient", answers { code, data }); null when the seller has no setting or Lazada refuses
/// a call.
/// </summary>
public class LazadaService(ValdaRiaDbContext db, IHttpClientFactory httpClientFactory) : ILazadaService
{
    public async Task<IntegrationSettingViewModel> GetLazadaIntegrationSettingAsync(string sellerId)
    {
        var setting = await db.LazadaIntegrationSettings.AsNoTracking().FirstOrDefaultAsync(s => s.SellerId == sellerId);
        return setting == null ? null : ShopeeService.ToViewModel(setting.IsActive, setting.CompanyProfileId, setting.DocumentType, new PlatformSettingViewModel { AccessToken = setting.AccessToken });
    }

    public Task<LazadaOrder> GetOrder(string tradeOrderId, string sellerId, string accessToken) =>
        GetDataAsync<LazadaOrder>($"order/get?order_id={Uri.EscapeDataString(tradeOrderId)}&seller_id={Uri.EscapeDataString(sellerId)}", accessToken);

    public Task<List<LazadaOrderItem>> GetOrderItems(string tradeOrderId, string sellerId, string accessToken) =>
        GetDataAsync<List<LazadaOrderItem>>($"order/items/get?order_id={Uri.EscapeDataString(tradeOrderId)}&seller_id={Uri.EscapeDataString(sellerId)}", accessToken);

    public Task<List<LazadaTransactionDetail>> GetTransacitonDetails(string tradeOrderId, string accessToken) =>
        GetDataAsync<List<LazadaTransactionDetail>>($"finance/transaction/details/get?trade_order_id={Uri.EscapeDataString(tradeOrderId)}", accessToken);

    private async Task<T> GetDataAsync<T>(string path, string accessToken)
    {
        var response = await httpClientFactory.CreateClient("LazadaClient").GetAsync($"{path}&access_token={Uri.EscapeDataString(accessToken)}");
        var body = response.IsSuccessStatusCode ? JObject.Parse(await response.Content.ReadAsStringAsync()) : null;
        return body != null && (string)body["code"] == "0" ? body["data"].ToObject<T>() : default;
    }
}
