using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.Services;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Interfaces;
using valdaRia.Domain.Core.Models;
using ZonedDateTime;

namespace valdaRia.Infrastructure.Core.Services;

public class JobTaskService(ValdaRiaDbContext context, ITemplateTokenRepository templateTokenRepository, ISystemUser systemUser, IServiceScopeFactory scopeFactory) : IJobTaskService
{
    /// <summary>One job task for the batch, owned by the company and product of the batch's template token.</summary>
    public async Task AddTask(List<SendDataRequestModel> datas, string eTaxNo)
    {
        var templateToken = await templateTokenRepository.GetByToken(datas[0].RawData.DeliveryModels[0].DeliveryInfo.TemplateToken);
        context.JobTasks.Add(new JobTask
        {
            EtaxNo = eTaxNo,
            CompanyCode = templateToken?.CompanyCode,
            ProductCode = templateToken?.ProductCode,
            CountFile = datas.Count,
            JobStatus = JobStatus.WaitingJsonSchemaValidation,
            DateCreated = ZonedDateTimeHelper.Now
        });
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Puts the signed-in company's job tasks back to the first waiting step and runs their
    /// regeneration (ValdaRiaService.ReGenerateService) in the background, in its own scope.
    /// </summary>
    public async Task AddTaskReGenerate(ReGenerateDocumentDto dto)
    {
        await context.JobTasks.Where(j => j.CompanyCode == systemUser.CompanyCode)
            .ExecuteUpdateAsync(s => s.SetProperty(j => j.JobStatus, JobStatus.WaitingJsonSchemaValidation).SetProperty(j => j.ErrorMessage, (string)null));
        _ = Task.Run(async () =>
        {
            using var scope = scopeFactory.CreateScope();
            await ((ValdaRiaService)scope.ServiceProvider.GetRequiredService<IETaxGoService>()).ReGenerateService(dto);
        });
    }

    public Task<JobTask> GetTaskById(string id) => context.JobTasks.FirstOrDefaultAsync(j => j.EtaxNo == id);

    /// <summary>The signed-in company's job tasks.</summary>
    public async Task<IEnumerable<JobTask>> GetJobTasksByCompanyCode(ReGenerateDocumentDto dto) =>
        await context.JobTasks.Where(j => j.CompanyCode == systemUser.CompanyCode).ToListAsync();

    /// <summary>False when no job task has this id.</summary>
    public async Task<bool> UpdateJobTaskStatusAsync(JobTaskStatusViewModel model) =>
        await context.JobTasks.Where(j => j.Id == model.JobTaskID)
            .ExecuteUpdateAsync(s => s.SetProperty(j => j.JobStatus, (JobStatus)model.JobTaskStatus)) > 0;
}
