/*
 * Picks the validation strategy to use for a given import source type.
 */
using valdaRia.Core.Generator.ViewModels;

namespace valdaRia.Core.Generator.Interfaces;

public interface IImportValidationStrategyResolver
{
    IImportValidationStrategy Resolve(ImportSourceType importSourceType);
}
