/*
 * Handles the DocOne command by adding the file row it carries to the context and saving it at
 * once.
 */
using MediatR;
using valdaRia.Delivery.Domain.Commands.DocOne;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Delivery.Domain.CommandHandlers;

/// <summary>
/// Records the archived file the command carries as a DocOneFile row.
/// </summary>
public class ProcessTaskDocOneCommandHandler : IRequestHandler<ProcessTaskDocOneCommand, bool>
{
    private readonly ValdaRiaDbContext dbContext;

    public ProcessTaskDocOneCommandHandler(ValdaRiaDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public async Task<bool> Handle(ProcessTaskDocOneCommand request, CancellationToken cancellationToken)
    {
        dbContext.DocOneFiles.Add(request.DocOneFile);
        // Returns true only when the save writes one or more rows; a failed save throws rather
        // than returning false.
        return await dbContext.SaveChangesAsync(cancellationToken) > 0;
    }
}
