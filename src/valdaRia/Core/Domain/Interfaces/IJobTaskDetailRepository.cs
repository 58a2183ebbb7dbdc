/*
 * Works with JobTaskDetail records: fetches one by eTax number and document number or by document
 * number alone, lists all under an eTax number, and writes a status with its date and message.
 * Other methods check whether documents already exist for a company, by delivery, by manual task,
 * or by document, product and template codes.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IJobTaskDetailRepository
{
    Task<JobTaskDetail> GetByKey(string eTaxNo, string documentNo);
    Task<JobTaskDetail> GetByDocumentNoAsync(string documentNo);
    Task<IEnumerable<JobTaskDetail>> GetByTaskNo(string eTaxNo);
    Task UpdateStatusAsync(string eTaxNo, string documentNo, DateTime dateStatus, int statusId, string message);
    /// <summary>
    /// Returns the document numbers of the delivery that already exist for the company.
    /// </summary>
    Task<List<string>> IsExistDocumentNoByTypeAsync(string companyCode, DeliveryModel deliveryModel);
    /// <summary>
    /// This overload returns JobTaskManualDuplicate entries, not bare document numbers.
    /// </summary>
    Task<List<JobTaskManualDuplicate>> IsExistDocumentNoByTypeAsync(JobTaskManualDto task);
    Task<bool> IsDocumentExistByCodeAsync(string documentCode, string companyCode, string productCode, string templateNo);
    Task<bool> IsDocumentSentByCodeAsync(string documentCode, string companyCode, string productCode, string templateNo);
}
