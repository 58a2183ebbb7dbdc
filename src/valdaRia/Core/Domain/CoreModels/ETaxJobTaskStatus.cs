/*
 * An enum whose only member, ExportData, has the explicit value 14.
 */
namespace valdaRia.Core.Domain.CoreModels;

public enum ETaxJobTaskStatus
{
    ExportData = 14
}
