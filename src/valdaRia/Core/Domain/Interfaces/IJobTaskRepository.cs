/*
 * Loads a JobTask by eTax number and updates its statistics, or its status with a bool result.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IJobTaskRepository
{
    Task<JobTask> GetByIdAsync(string eTaxNo);
    Task UpdateJobTaskStatAsync(string eTaxNo, bool isSuccess);
    Task<bool> UpdateJobTaskStatusAsync(string eTaxNo, int statusId, string errorMessage);
}
