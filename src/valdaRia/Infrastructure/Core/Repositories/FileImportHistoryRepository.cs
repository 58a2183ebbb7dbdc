using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class FileImportHistoryRepository(ValdaRiaDbContext context) : IFileImportHistoryRepository
{
    public async Task<bool> CreateHistoryAsync(FileImportHistory history)
    {
        context.FileImportHistories.Add(history);
        return await context.SaveChangesAsync() > 0;
    }
}
