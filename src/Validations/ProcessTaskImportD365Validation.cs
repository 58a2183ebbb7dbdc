/*
 * Rejects a ProcessTaskImportD365Command whose Data is null; no other property of the command is
 * checked.
 */
using FluentValidation;

using valdaRia.Core.Generator.Commands;

namespace valdaRia.Core.Generator.Validations;

public class ProcessTaskImportD365Validation : AbstractValidator<ProcessTaskImportD365Command>
{
    public ProcessTaskImportD365Validation()
    {
        RuleFor(x => x.Data).NotNull();
    }
}
