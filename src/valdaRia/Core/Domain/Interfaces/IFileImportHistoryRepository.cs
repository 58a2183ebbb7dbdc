/*
 * Stores a FileImportHistory record and reports success as a bool.
 */
using valdaRia.Core.Domain.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IFileImportHistoryRepository
{
    Task<bool> CreateHistoryAsync(FileImportHistory history);
}
