using valdaRia.Domain.Core.Interfaces;

namespace valdaRia.Infrastructure.Core;

/// <summary>
/// The unit of work handed to command handlers; the repositories save their own changes.
/// </summary>
public class UnitOfWork : IUnitOfWork
{
}
