/*
 * Five not-found error kinds with implicit values 0 through 4, in declared order.
 */
namespace valdaRia.Core.Domain.Models.Enums;

public enum ErrorList
{
    CompanyProfileNotFoundInDatabase,
    TemplateNotFoundInDatabase,
    JobTaskNotFoundInDatabase,
    CompanyNotFoundInDatabase,
    ProductNotFoundInDatabase
}
