/*
 * Lists the import sources that a validation strategy can be resolved for.
 */
namespace valdaRia.Core.Generator.ViewModels;

public enum ImportSourceType
{
    Default = 0,
    
    FlowAccount = 1,
}
