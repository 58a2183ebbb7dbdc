/*
 * Reports the outcome for one imported Excel document: its number and type, a validation flag with
 * optional email and SMS checks, and error or warning text.
 */
using System.Collections.Generic;

using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Generator.ViewModels;

public class ExcelImportFeedbackModel
{
    public List<ExcelMetadata> ExcelMetadata { get; set; }
    public string DocumentNo { get; set; }
    public string DocumentType { get; set; }
    public bool Validate { get; set; }
    public bool? ValidateEmail { get; set; }
    public bool? ValidateSms { get; set; }
    public string ErrorMessage { get; set; }
    public string WarningMessage { get; set; }
}
