/*
 * Abstract integration event that carries a company code, an optional cycle date, feature flags
 * and an optional document id; the constructor only copies its arguments into settable properties.
 */
using System;
using EventBus.Events;
using valdaRia.Domain.Core.Enums;

namespace valdaRia.Core.Generator.Events;

public abstract class BaseCopyToDocOneEvent : IntegrationEvent
{
    protected BaseCopyToDocOneEvent(string companyCode, DateTime? dateCycle, EnabledFeatures enabledFeatures,
        long? docOneId)
    {
        DateCycle = dateCycle;
        EnabledFeatures = enabledFeatures;
        DocOneId = docOneId;
        CompanyCode = companyCode;
    }

    public long? DocOneId { get; set; }
    public DateTime? DateCycle { get; set; }
    public EnabledFeatures EnabledFeatures { get; set; }
    public string CompanyCode { get; set; }
}
