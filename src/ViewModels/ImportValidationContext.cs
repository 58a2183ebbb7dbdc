/*
 * Bundles the imported data, which must be set at creation, with a company code that may stay
 * unset.
 */
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Generator.ViewModels;

public class ImportValidationContext
{
    public required DataImportModel DataImport { get; set; }
    
    public string CompanyCode { get; set; }
}
