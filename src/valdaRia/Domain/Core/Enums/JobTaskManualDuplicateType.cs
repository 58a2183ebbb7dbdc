/*
 * Enum with two values, Companies (0) and DocumentNo (1), numbered from zero by default.
 */
namespace valdaRia.Domain.Core.Enums;

public enum JobTaskManualDuplicateType
{
    Companies,
    DocumentNo
}
