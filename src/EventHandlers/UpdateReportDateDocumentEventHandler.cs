/*
 * Reacts to UpdateReportDateDocumentEvent by asking the report service to update the report date
 * for the document that matches the event's company code and e-tax number.
 */
using valdaRia.Core.Domain.EventHandlers;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Generator.Events;
using EventBus.Abstractions;
using Exceptionless;
using Microsoft.Extensions.DependencyInjection;

namespace valdaRia.Core.Generator.EventHandlers;

internal class UpdateReportDateDocumentEventHandler : IntegrationEventHandler,
   IIntegrationEventHandler<UpdateReportDateDocumentEvent>
{
   private readonly IReportV2Service reportV2Service;

   public UpdateReportDateDocumentEventHandler(
       IEventBus bus,
       IServiceScopeFactory serviceScopeFactory,
       IReportV2Service reportV2Service)
       : base(bus, serviceScopeFactory)
   {
      this.reportV2Service = reportV2Service;
   }

   /// <summary>
   /// Any exception from the update is caught and submitted to Exceptionless tagged Report and
   /// Update, so Handle completes normally even when the update fails.
   /// </summary>
   public async Task Handle(UpdateReportDateDocumentEvent @event)
   {
      try
      {
         await reportV2Service.UpdateReportDateDocumentByETaxNo(@event.CompanyCode, @event.ETaxNo);
      }
      catch (Exception e)
      {
         e.ToExceptionless().AddTags(["Report", "Update"]).Submit();
      }
   }

}
