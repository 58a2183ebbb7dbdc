/*
 * Wraps a SendDataRequestModel, held in lowercase data, as an import command for
 * ImportDataCommandHandler. IsValid stores the ProcessTaskImportDataValidation result in
 * ValidationResult and returns its flag.
 */
using valdaRia.Domain.Core.Commands;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Validations;

namespace valdaRia.Core.Generator.Commands
{
    public class ProcessTaskImportDataCommand : Command
    {
        public ProcessTaskImportDataCommand(SendDataRequestModel data)
        {
            this.data = data;
        }
        public SendDataRequestModel data { get; set; }
        public override bool IsValid()
        {
            ValidationResult = new ProcessTaskImportDataValidation().Validate(this);

            return ValidationResult.IsValid;
        }
    }
}
