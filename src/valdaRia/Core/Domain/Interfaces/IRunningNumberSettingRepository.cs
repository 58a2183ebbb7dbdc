using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IRunningNumberSettingRepository
{
    Task<List<RunningNumberSetting>> GetByCompanyCode(string companyCode);
    /// <summary>
    /// Returns the running number issued, or a value of 0 or less when none was issued.
    /// </summary>
    Task<int> IncrementEndNumberAsync(string companyCode, string documentCode, int startNumber);
}
