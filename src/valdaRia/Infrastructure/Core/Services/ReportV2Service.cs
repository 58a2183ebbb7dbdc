using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using ZonedDateTime;

namespace valdaRia.Infrastructure.Core.Services;

public class ReportV2Service(ValdaRiaDbContext context) : IReportV2Service
{
    /// <summary>Stamps the company's job task with the current Thai time as the date its documents count in reports.</summary>
    public Task UpdateReportDateDocumentByETaxNo(string companyCode, string eTaxNo) =>
        context.JobTasks.Where(j => j.EtaxNo == eTaxNo && j.CompanyCode == companyCode)
            .ExecuteUpdateAsync(s => s.SetProperty(j => j.DateReport, ZonedDateTimeHelper.Now));
}
