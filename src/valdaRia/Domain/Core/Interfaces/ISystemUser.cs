/*
 * The signed-in user's id, company code and numeric access level, read-only to consumers.
 */
namespace valdaRia.Domain.Core.Interfaces;

public interface ISystemUser
{
    string UserId { get; }
    string CompanyCode { get; }
    int AccessLevel { get; }
}
