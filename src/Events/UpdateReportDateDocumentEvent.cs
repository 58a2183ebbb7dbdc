/*
 * Integration event naming a company code and an ETax number, both set once by the constructor.
 */
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class UpdateReportDateDocumentEvent : IntegrationEvent
    {
        public string CompanyCode { get; set; }
        public string ETaxNo { get; set; }
        public UpdateReportDateDocumentEvent(string companyCode, string eTaxNo)
        {
            CompanyCode = companyCode;
            ETaxNo = eTaxNo;
        }
    }
}
