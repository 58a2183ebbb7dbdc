/*
 * Interface with no members; InfrastructureBootStrapper registers UnitOfWork for it once per
 * scope.
 */
namespace valdaRia.Domain.Core.Interfaces;

public interface IUnitOfWork
{
}
