using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class JobTaskDetailV2Repository(ValdaRiaDbContext db) : IJobTaskDetailV2Repository
{
    /// <summary>
    /// A document is held when the company has a job task detail of the same number and type;
    /// deliveries left with no document are dropped.
    /// </summary>
    public async Task<DataImportModel> RemoveExistedDocument(string companyCode, DataImportModel model)
    {
        var numbers = model.DeliveryModels.SelectMany(d => d.Documents).Select(d => d.Header.ExchangedDocument.Id).ToList();
        var existing = await db.JobTaskDetails.Where(d => d.CompanyCode == companyCode && numbers.Contains(d.DocumentNo))
            .Select(d => new { d.DocumentNo, d.DocumentType }).ToListAsync();
        foreach (var delivery in model.DeliveryModels)
        {
            delivery.Documents.RemoveAll(d => existing.Any(e => e.DocumentNo == d.Header.ExchangedDocument.Id && e.DocumentType == d.Header.ExchangedDocument.TypeCode));
        }

        model.DeliveryModels.RemoveAll(d => d.Documents.Count == 0);
        return model;
    }
}
