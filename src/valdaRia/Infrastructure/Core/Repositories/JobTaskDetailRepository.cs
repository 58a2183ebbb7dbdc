using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models.Enums;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class JobTaskDetailRepository(ValdaRiaDbContext db) : IJobTaskDetailRepository
{
    public Task<JobTaskDetail> GetByKey(string eTaxNo, string documentNo) => db.JobTaskDetails.FirstOrDefaultAsync(d => d.EtaxNo == eTaxNo && d.DocumentNo == documentNo);

    public Task<JobTaskDetail> GetByDocumentNoAsync(string documentNo) =>
        db.JobTaskDetails.OrderByDescending(d => d.DateCreated).FirstOrDefaultAsync(d => d.DocumentNo == documentNo);

    public async Task<IEnumerable<JobTaskDetail>> GetByTaskNo(string eTaxNo) => await db.JobTaskDetails.Where(d => d.EtaxNo == eTaxNo).ToListAsync();

    /// <summary>
    /// The message has no column; the status and, for a completed document, the completion date
    /// are kept.
    /// </summary>
    public async Task UpdateStatusAsync(string eTaxNo, string documentNo, DateTime dateStatus, int statusId, string message)
    {
        var detail = await GetByKey(eTaxNo, documentNo);
        if (detail == null)
        {
            return;
        }

        detail.StatusId = statusId;
        if (statusId == (int)JobStatus.Completed)
        {
            detail.DateCompleted = dateStatus;
        }

        await db.SaveChangesAsync();
    }

    public async Task<List<string>> IsExistDocumentNoByTypeAsync(string companyCode, DeliveryModel deliveryModel)
    {
        var documents = deliveryModel.Documents.Select(d => d.Header.ExchangedDocument).ToList();
        var stored = await StoredDocumentsAsync(db, companyCode, documents.Select(d => d.Id).ToList());
        return documents.Where(d => stored.Contains((d.Id, d.TypeCode))).Select(d => d.Id).Distinct().ToList();
    }

    public async Task<List<JobTaskManualDuplicate>> IsExistDocumentNoByTypeAsync(JobTaskManualDto task)
    {
        var stored = await StoredDocumentsAsync(db, task.CompanyCode, task.JobTaskDetails.Select(d => d.DocumentNo).ToList());
        return task.JobTaskDetails.Where(d => stored.Contains((d.DocumentNo, d.DocumentType)))
            .Select(d => new JobTaskManualDuplicate
            {
                DuplicateType = JobTaskManualDuplicateType.DocumentNo,
                ErrorMessage = $"DocumentNo {d.DocumentNo} already exists.",
                DocumentNo = d.DocumentNo,
                DocumentType = d.DocumentType
            }).ToList();
    }

    /// <summary>Number and type of the company's stored documents among these numbers.</summary>
    internal static async Task<HashSet<(string, string)>> StoredDocumentsAsync(ValdaRiaDbContext db, string companyCode, List<string> numbers) =>
        (await db.JobTaskDetails.Where(d => d.CompanyCode == companyCode && numbers.Contains(d.DocumentNo))
            .Select(d => new { d.DocumentNo, d.DocumentType }).ToListAsync()).Select(d => (d.DocumentNo, d.DocumentType)).ToHashSet();

    /// <summary>
    /// A job task detail keeps no template number, so documents are matched on company, product
    /// and document number.
    /// </summary>
    public Task<bool> IsDocumentExistByCodeAsync(string documentCode, string companyCode, string productCode, string templateNo) =>
        db.JobTaskDetails.AnyAsync(d => d.DocumentNo == documentCode && d.CompanyCode == companyCode && d.ProductCode == productCode);

    /// <summary>
    /// A document counts as sent once it has an RD transfer status.
    /// </summary>
    public Task<bool> IsDocumentSentByCodeAsync(string documentCode, string companyCode, string productCode, string templateNo) =>
        db.JobTaskDetails.AnyAsync(d => d.DocumentNo == documentCode && d.CompanyCode == companyCode && d.ProductCode == productCode && d.RdstatusId != null);
}
