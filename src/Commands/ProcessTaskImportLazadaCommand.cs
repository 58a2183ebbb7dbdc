/*
 * Wraps a DataImportEventModel as the Lazada import command handled by ImportDataCommandHandler.
 * IsValid runs ProcessTaskImportLazadaValidation, stores the result in ValidationResult and
 * returns its IsValid flag.
 */
using valdaRia.Domain.Core.Commands;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Validations;

namespace valdaRia.Core.Generator.Commands
{
    public class ProcessTaskImportLazadaCommand : Command
    {
        public ProcessTaskImportLazadaCommand(DataImportEventModel data)
        {
            this.Data = data;
        }
        public DataImportEventModel Data { get; set; }
        public override bool IsValid()
        {
            ValidationResult = new ProcessTaskImportLazadaValidation().Validate(this);

            return ValidationResult.IsValid;
        }
    }
}
