/*
 * Integration event reporting a job task detail's status at a given time, with an optional
 * message. It can be built empty, from a JobTaskDetail, or from explicit values.
 */
using valdaRia.Domain.Core.Models;
using EventBus.Events;
using System;

namespace valdaRia.Core.Generator.Events
{
    public class UpdateJobTaskDetailStatusEvent : IntegrationEvent
    {
        /// <summary>
        /// Leaves every property at its default: null strings, StatusId 0 and DateTime.MinValue.
        /// </summary>
        public UpdateJobTaskDetailStatusEvent()
        {
        }

        /// <summary>
        /// Copies EtaxNo, DocumentNo and StatusId from detail. A null detail throws
        /// NullReferenceException before the chained constructor runs.
        /// </summary>
        public UpdateJobTaskDetailStatusEvent(JobTaskDetail detail, DateTime dateStatus, string? message = null) : this(detail.EtaxNo, detail.DocumentNo, detail.StatusId, dateStatus, message)
        {
        }

        public UpdateJobTaskDetailStatusEvent(string eTaxNo, string documentNo, int statusId, DateTime dateStatus, string? message)
        {
            ETaxNo = eTaxNo;
            DocumentNo = documentNo;
            StatusId = statusId;
            DateStatus = dateStatus;
            Message = message;
        }

        public string ETaxNo { get; set; }
        public string DocumentNo { get; set; }
        public int StatusId { get; set; }
        public DateTime DateStatus { get; set; }
        public string? Message { get; set; }
    }
}
