/*
 * Integration event wrapping a Shopee webhook payload typed as
 * ShopeeWebhookBase<ShopeeWebhookData>, stored in Data.
 */
using valdaRia.Core.Domain.Models;
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class ShopeeOrderDocumentProcessEvent : IntegrationEvent
    {
        public ShopeeWebhookBase<ShopeeWebhookData> Data { get; set; }
        public ShopeeOrderDocumentProcessEvent(ShopeeWebhookBase<ShopeeWebhookData> data) => Data = data;
    }
}
