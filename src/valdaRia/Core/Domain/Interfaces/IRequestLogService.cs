/*
 * Adds a request log of an action, raw data, eTax number and response, optionally flagged as
 * batch, and fetches logs by id or eTax number.
 */
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IRequestLogService
{
    Task AddRequestLog(string action, string rawData, string eTaxNo, Response response, bool isBatch = false);
    Task<RequestLog> GetLogById(long id);
    Task<RequestLog> GetLogByEtaxNoAsync(string eTaxNo);
}
