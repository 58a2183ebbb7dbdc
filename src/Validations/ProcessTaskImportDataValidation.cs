/*
 * Rejects a ProcessTaskImportDataCommand whose lowercase data property is null; nothing else is
 * checked.
 */
using FluentValidation;

using valdaRia.Core.Generator.Commands;

namespace valdaRia.Core.Generator.Validations;

public class ProcessTaskImportDataValidation : AbstractValidator<ProcessTaskImportDataCommand>
{
    public ProcessTaskImportDataValidation()
    {
        RuleFor(x => x.data).NotNull();
    }
}
