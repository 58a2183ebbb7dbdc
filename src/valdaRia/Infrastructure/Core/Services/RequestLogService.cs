using AutoMapper;
using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Services;

public class RequestLogService(ValdaRiaDbContext context, IMapper mapper) : IRequestLogService
{
    /// <summary>Keeps the raw request with the response's message, so it can be rerun or downloaded later.</summary>
    public async Task AddRequestLog(string action, string rawData, string eTaxNo, Response response, bool isBatch = false)
    {
        var log = mapper.Map<RequestLog>(response) ?? new RequestLog();
        log.Action = action;
        log.RawData = rawData;
        log.EtaxNo = eTaxNo;
        log.IsBatch = isBatch;
        context.RequestLogs.Add(log);
        await context.SaveChangesAsync();
    }

    public async Task<RequestLog> GetLogById(long id) => await context.RequestLogs.FindAsync(id);

    /// <summary>The latest request logged for the eTax number.</summary>
    public Task<RequestLog> GetLogByEtaxNoAsync(string eTaxNo) =>
        context.RequestLogs.Where(l => l.EtaxNo == eTaxNo).OrderByDescending(l => l.Id).FirstOrDefaultAsync();
}
