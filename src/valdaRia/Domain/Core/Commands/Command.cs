/*
 * Base of all commands: each is a MediatR request answered with a bool, and each subclass decides
 * its own validity.
 */
using FluentValidation.Results;
using MediatR;

namespace valdaRia.Domain.Core.Commands;

public abstract class Command : IRequest<bool>
{
    public ValidationResult ValidationResult { get; set; }

    public abstract bool IsValid();
}
