/*
 * Integration event reporting a success or failure outcome for the job task identified by ETaxNo.
 */
using EventBus.Events;

namespace valdaRia.Core.Generator.Events
{
    public class UpdateJobTaskStatEvent : IntegrationEvent
    {
        public UpdateJobTaskStatEvent(string eTaxNo, bool isSuccess)
        {
            ETaxNo = eTaxNo;
            IsSuccess = isSuccess;
        }

        public string ETaxNo { get; set; }
        public bool IsSuccess { get; set; }
    }
}
