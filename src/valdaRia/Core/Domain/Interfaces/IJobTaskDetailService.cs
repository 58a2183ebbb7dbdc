/*
 * Declares an interface with no members, so it requires nothing of implementers.
 */
namespace valdaRia.Core.Domain.Interfaces;

public interface IJobTaskDetailService
{
}
