/*
 * Wraps a DataImportEventModel as the Shopee import command handled by ImportDataCommandHandler.
 * IsValid runs ProcessTaskImportShopeeValidation, stores the result in ValidationResult and
 * returns its IsValid flag.
 */
using valdaRia.Domain.Core.Commands;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Generator.Validations;

namespace valdaRia.Core.Generator.Commands
{
    public class ProcessTaskImportShopeeCommand : Command
    {
        public ProcessTaskImportShopeeCommand(DataImportEventModel data)
        {
            this.Data = data;
        }
        public DataImportEventModel Data { get; set; }
        public override bool IsValid()
        {
            ValidationResult = new ProcessTaskImportShopeeValidation().Validate(this);

            return ValidationResult.IsValid;
        }
    }
}
