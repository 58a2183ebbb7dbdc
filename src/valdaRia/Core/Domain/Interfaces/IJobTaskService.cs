/*
 * Adds job tasks from send-data requests or from a regeneration request, fetches them by id or
 * company code, and updates their status.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IJobTaskService
{
    Task AddTask(List<SendDataRequestModel> datas, string eTaxNo);
    Task AddTaskReGenerate(ReGenerateDocumentDto dto);
    Task<JobTask> GetTaskById(string id);
    Task<IEnumerable<JobTask>> GetJobTasksByCompanyCode(ReGenerateDocumentDto dto);
    Task<bool> UpdateJobTaskStatusAsync(JobTaskStatusViewModel model);
}
