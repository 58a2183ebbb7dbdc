using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

/// <summary>
/// Settings are kept per company-profile code; EndNumber is the last number issued.
/// </summary>
public class RunningNumberSettingRepository(ValdaRiaDbContext db) : IRunningNumberSettingRepository
{
    public Task<List<RunningNumberSetting>> GetByCompanyCode(string companyCode) => db.RunningNumberSettings.Where(s => s.CompanyCode == companyCode).ToListAsync();

    /// <summary>
    /// Issues the next number of the newest active setting in one statement: one past the stored
    /// end number, and not below <paramref name="startNumber"/>. 0 when there is no such setting.
    /// </summary>
    public async Task<int> IncrementEndNumberAsync(string companyCode, string documentCode, int startNumber) =>
        (await db.Database.SqlQuery<int>($"""
            UPDATE "RunningNumberSettings" SET "EndNumber" = GREATEST("EndNumber" + 1, {startNumber})
            WHERE "Id" = (SELECT "Id" FROM "RunningNumberSettings" WHERE "CompanyCode" = {companyCode} AND "DocumentCode" = {documentCode} AND "IsActive" ORDER BY "DateCreated" DESC LIMIT 1)
            RETURNING "EndNumber" AS "Value"
            """).ToListAsync()).FirstOrDefault();
}
