/*
 * Rejects a ProcessTaskImportLazadaCommand whose Data is null; no other property of the command is
 * checked.
 */
using FluentValidation;

using valdaRia.Core.Generator.Commands;

namespace valdaRia.Core.Generator.Validations;

public class ProcessTaskImportLazadaValidation : AbstractValidator<ProcessTaskImportLazadaCommand>
{
    public ProcessTaskImportLazadaValidation()
    {
        RuleFor(x => x.Data).NotNull();
    }
}
