/*
 * Declares one asynchronous check that turns an import context into a validation result.
 */
using valdaRia.Core.Generator.ViewModels;

namespace valdaRia.Core.Generator.Interfaces;

public interface IImportValidationStrategy
{
    Task<ValidationResult> ValidateAsync(ImportValidationContext context);
}
