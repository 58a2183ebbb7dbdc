using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class JobTaskRepository(ValdaRiaDbContext context) : IJobTaskRepository
{
    public Task<JobTask> GetByIdAsync(string eTaxNo) =>
        context.JobTasks.FirstOrDefaultAsync(j => j.EtaxNo == eTaxNo);

    /// <summary>Counts one more succeeded or failed document, in the database itself so parallel events add up.</summary>
    public async Task UpdateJobTaskStatAsync(string eTaxNo, bool isSuccess)
    {
        var jobTasks = context.JobTasks.Where(j => j.EtaxNo == eTaxNo);
        if (isSuccess)
        {
            await jobTasks.ExecuteUpdateAsync(s => s.SetProperty(j => j.CountSuccess, j => j.CountSuccess + 1));
        }
        else
        {
            await jobTasks.ExecuteUpdateAsync(s => s.SetProperty(j => j.CountFail, j => j.CountFail + 1));
        }
    }

    /// <summary>False when no job task has this eTax number.</summary>
    public async Task<bool> UpdateJobTaskStatusAsync(string eTaxNo, int statusId, string errorMessage) =>
        await context.JobTasks.Where(j => j.EtaxNo == eTaxNo)
            .ExecuteUpdateAsync(s => s.SetProperty(j => j.JobStatus, (JobStatus)statusId).SetProperty(j => j.ErrorMessage, errorMessage)) > 0;
}
