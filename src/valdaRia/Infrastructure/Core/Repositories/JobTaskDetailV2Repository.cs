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
        var stored = await JobTaskDetailRepository.StoredDocumentsAsync(db, companyCode, numbers);
        foreach (var delivery in model.DeliveryModels)
        {
            delivery.Documents.RemoveAll(d => stored.Contains((d.Header.ExchangedDocument.Id, d.Header.ExchangedDocument.TypeCode)));
        }

        model.DeliveryModels.RemoveAll(d => d.Documents.Count == 0);
        return model;
    }
}
