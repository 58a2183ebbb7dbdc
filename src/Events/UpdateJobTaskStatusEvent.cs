/*
 * Integration event setting a job task's status, with an optional error message.
 */
using EventBus.Events;
using System;

namespace valdaRia.Core.Generator.Events
{
    public class UpdateJobTaskStatusEvent : IntegrationEvent
    {
        public UpdateJobTaskStatusEvent(string eTaxNo, int statusId, string? errorMessage)
        {
            ETaxNo = eTaxNo;
            StatusId = statusId;
            ErrorMessage = errorMessage;
        }

        public string ETaxNo { get; set; }
        public int StatusId { get; set; }
        public string? ErrorMessage { get; set; }
        /// <summary>
        /// RetryCount and DateStatusUpdated are not set by the constructor, so they stay 0 and
        /// DateTime.MinValue unless assigned.
        /// </summary>
        public int RetryCount { get; set; }
        public DateTime DateStatusUpdated { get; set; }
    }
}
