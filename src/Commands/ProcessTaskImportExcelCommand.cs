/*
 * Wraps a DataImportEventModel as the Excel import command handled by ImportDataCommandHandler.
 * IsValid runs ProcessTaskImportExcelValidation, stores the result in ValidationResult and returns
 * its IsValid flag.
 */
using valdaRia.Domain.Core.Commands;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Validations;

namespace valdaRia.Core.Generator.Commands
{
    public class ProcessTaskImportExcelCommand : Command
    {
        public ProcessTaskImportExcelCommand(DataImportEventModel data)
        {
            this.Data = data;
        }
        public DataImportEventModel Data { get; set; }
        public override bool IsValid()
        {
            ValidationResult = new ProcessTaskImportExcelValidation().Validate(this);

            return ValidationResult.IsValid;
        }
    }
}
