/*
 * Integration event wrapping a LazadaOrderStatusWebhook payload, which the constructor stores in
 * Data.
 */
using valdaRia.Core.Domain.Models;
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class LazadaOrderDocumentProcessEvent : IntegrationEvent
    {
        public LazadaOrderStatusWebhook Data { get; set; }
        public LazadaOrderDocumentProcessEvent(LazadaOrderStatusWebhook data) => Data = data;
    }
}
