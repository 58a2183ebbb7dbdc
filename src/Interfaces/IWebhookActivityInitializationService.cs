using System.Collections.Generic;
using System.Threading.Tasks;
using valdaRia.Domain.Core.Models;
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Generator.Interfaces
{
    /// <summary>
    /// Service for initializing webhook activities
    /// </summary>
    public interface IWebhookActivityInitializationService
    {
        /// <summary>
        /// Initializes webhook activities for the given webhook settings asynchronously
        /// </summary>
        /// <param name="webhookSettings">List of webhook integration settings</param>
        /// <param name="data">Data import model</param>
        /// <returns>Task that completes when activities are initialized</returns>
        Task InitializeWebhookActivitiesAsync(List<IntegrationSettingViewModel> webhookSettings, DataImportModel data);
    }
}
