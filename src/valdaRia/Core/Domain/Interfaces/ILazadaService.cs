/*
 * Lazada lookups: the integration setting by seller id, and an order, its items and its
 * transaction details by trade order id; each order call takes an access token.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Domain.Interfaces;

public interface ILazadaService
{
    Task<IntegrationSettingViewModel> GetLazadaIntegrationSettingAsync(string sellerId);
    Task<LazadaOrder> GetOrder(string tradeOrderId, string sellerId, string accessToken);
    Task<List<LazadaOrderItem>> GetOrderItems(string tradeOrderId, string sellerId, string accessToken);
    Task<List<LazadaTransactionDetail>> GetTransacitonDetails(string tradeOrderId, string accessToken);
}
