/*
 * Receives seven import commands through MediatR and hands each one's payload to the e-tax service
 * for sending. Every Handle method takes the same two steps. If the command fails its own IsValid
 * check, the errors go to the notification handler and the method returns false. Otherwise it
 * awaits SendJson with a fixed module name and returns true. The SendDataResponse from SendJson is
 * never inspected, so true means only that the call finished without throwing. The unit of work,
 * bus and notification handler go to the CommandHandler base, and the service field is the only
 * state the handlers share.
 */
using valdaRia.Core.Domain.ViewModels.JobTaskDetailHistory;
using valdaRia.Core.Generator.Commands;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Domain.Core.Bus;
using valdaRia.Domain.Core.Commands;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Notifications;
using MediatR;

namespace valdaRia.Core.Generator.CommandHandlers;

public class ImportDataCommandHandler : CommandHandler,
   IRequestHandler<ProcessTaskImportDataCommand, bool>,
   IRequestHandler<ProcessTaskImportWebCommand, bool>,
   IRequestHandler<ProcessTaskImportExcelCommand, bool>,
   IRequestHandler<ProcessTaskImportD365Command, bool>,
   IRequestHandler<ProcessTaskImportFlowAccountCommand, bool>,
   IRequestHandler<ProcessTaskImportShopeeCommand, bool>,
   IRequestHandler<ProcessTaskImportLazadaCommand, bool>
{
   /// <summary>
   /// Shared by all seven handlers; every successful path ends in exactly one SendJson call on it.
   /// </summary>
   private readonly IETaxGoService valdaRiaService;

   public ImportDataCommandHandler(
       IUnitOfWork uow,
       IMediatorHandler bus,
       IDomainNotificationHandler notifications,
       IETaxGoService valdaRiaService)
       : base(uow, bus, notifications)
   {
      this.valdaRiaService = valdaRiaService;
   }

   public async Task<bool> Handle(ProcessTaskImportDataCommand request, CancellationToken cancellationToken)
   {
      // Validation comes before any work, so an invalid command never reaches SendJson.
      if (!request.IsValid())
      {
         NotifyValidationErrors(request);
         return false;
      }
      // This is the only handler that passes the PDF and XML bytes from the command, and it builds
      // no user model. The interface default leaves that model null, and isBatch is false, as it
      // is for ImportWeb.
      await valdaRiaService.SendJson(request.data.RawData, "ImportData",
         isBatch: false,
         pdfFile: request.data.PdfFile,
         xmlFile: request.data.XmlFile);
      return true;
   }

   public async Task<bool> Handle(ProcessTaskImportWebCommand request, CancellationToken cancellationToken)
   {
      if (!request.IsValid())
      {
         NotifyValidationErrors(request);
         return false;
      }

      // Carries the importing user's type and id through to SendJson alongside the data.
      var userImportModel = new EventUserImportModel()
      {
         UserType = request.Data.UserType,
         UserId = request.Data.UserId
      };
      // The positional arguments are the module name "ImportWeb", isBatch false, no PDF or XML
      // bytes, then the user model.
      await valdaRiaService.SendJson(request.Data.Data, "ImportWeb", false, null, null, userImportModel);
      return true;
   }

   public async Task<bool> Handle(ProcessTaskImportExcelCommand request, CancellationToken cancellationToken)
   {
      if (!request.IsValid())
      {
         NotifyValidationErrors(request);
         return false;
      }

      var userImportModel = new EventUserImportModel()
      {
         UserType = request.Data.UserType,
         UserId = request.Data.UserId
      };
      // Same shape as ImportWeb but with isBatch true. The Excel, D365, FlowAccount, Shopee and
      // Lazada handlers differ from each other only in the module name string.
      await valdaRiaService.SendJson(request.Data.Data, "ImportExcel", true, null, null, userImportModel);


      // Reached only after SendJson returns. An exception from it propagates out of Handle instead
      // of producing false.
      return true;
   }

   public async Task<bool> Handle(ProcessTaskImportD365Command request, CancellationToken cancellationToken)
   {
      if (!request.IsValid())
      {
         NotifyValidationErrors(request);
         return false;
      }

      var userImportModel = new EventUserImportModel()
      {
         UserType = request.Data.UserType,
         UserId = request.Data.UserId
      };
      await valdaRiaService.SendJson(request.Data.Data, "ImportD365", true, null, null, userImportModel);
      return true;
   }

   public async Task<bool> Handle(ProcessTaskImportFlowAccountCommand request, CancellationToken cancellationToken)
   {
      if (!request.IsValid())
      {
         NotifyValidationErrors(request);
         return false;
      }

      var userImportModel = new EventUserImportModel()
      {
         UserType = request.Data.UserType,
         UserId = request.Data.UserId
      };
      await valdaRiaService.SendJson(request.Data.Data, "ImportFlowAccount", true, null, null, userImportModel);
      return true;
   }

   public async Task<bool> Handle(ProcessTaskImportShopeeCommand request, CancellationToken cancellationToken)
   {
      if (!request.IsValid())
      {
         NotifyValidationErrors(request);
         return false;
      }

      var userImportModel = new EventUserImportModel()
      {
         UserType = request.Data.UserType,
         UserId = request.Data.UserId
      };
      await valdaRiaService.SendJson(request.Data.Data, "ImportShopee", true, null, null, userImportModel);
      return true;
   }

   public async Task<bool> Handle(ProcessTaskImportLazadaCommand request, CancellationToken cancellationToken)
   {
      if (!request.IsValid())
      {
         NotifyValidationErrors(request);
         return false;
      }

      var userImportModel = new EventUserImportModel()
      {
         UserType = request.Data.UserType,
         UserId = request.Data.UserId
      };
      await valdaRiaService.SendJson(request.Data.Data, "ImportLazada", true, null, null, userImportModel);
      return true;
   }
}
