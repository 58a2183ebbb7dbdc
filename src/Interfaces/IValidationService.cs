/*
 * Declares validation at three levels: a whole import model, one delivery item against a template
 * token, and a manual job task. The whole-input checks return ValidationResult, while the per-item
 * check returns ValidationItemResult.
 */
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Domain.Core.Dtos;
using valdaRia.Domain.Core.Enums;
using valdaRia.Domain.Core.Models;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Interfaces
{
    public interface IValidationService
    {
        Task<ValidationResult> Validation(DataImportModel dataImport);

        /// <summary>
        /// By default this validates index zero with no extra features enabled, and the
        /// document-number check is on.
        /// </summary>
        Task<ValidationItemResult> Validation(
            DeliveryModel deliveryModel,
            TemplateToken template,
            int index = 0,
            EnabledFeatures enabledFeatures = EnabledFeatures.None,
            bool shouldCheckForDocumentNo = true
        );

        Task<ValidationResult> Validation(
            JobTaskManualDto dataImport
        );

    }
}
