using valdaRia.Core.Domain.Models;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IFlowAccountIntegrationService
{
    /// <summary>
    /// Settings whose schedule runs at the given hour.
    /// </summary>
    Task<IEnumerable<FlowAccountIntegrationSetting>> GetCronSettingFromCore(int hour);
    Task<AccessTokenResult> GetAccessToken(string clientId, string clientSecret);
}
