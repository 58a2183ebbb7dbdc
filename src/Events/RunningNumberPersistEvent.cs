/*
 * Integration event identifying a running-number sequence by company and document code, with a
 * start value. All three properties are get-only, so they are fixed once the constructor returns.
 */
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class RunningNumberPersistEvent : IntegrationEvent
    {
        public string CompanyCode { get; }
        public string DocumentCode { get; }
        public int StartAt { get; } 

        public RunningNumberPersistEvent(string companyCode, string documentCode, int startAt)
        {
            CompanyCode = companyCode;
            DocumentCode = documentCode;
            StartAt = startAt;
        }
    }
}
