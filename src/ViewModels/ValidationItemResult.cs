/*
 * Validation result for a single document. The flag starts false and the email and SMS checks
 * unset. Unlike SendDataResponse, the messages start as empty strings rather than null, while
 * DocumentNo and DocumentType start null.
 */
namespace valdaRia.Core.Generator.ViewModels;

public class ValidationItemResult
{
    public ValidationItemResult()
    {
        Validate = false;
        ValidateEmail = null;
        ValidateSms = null;
        ErrorMessage = string.Empty;
        WarningMessage = string.Empty;
        DocumentNo = null;
    }

    public bool Validate { get; set; }
    public bool? ValidateEmail { get; set; }
    public bool? ValidateSms { get; set; }
    public string ErrorMessage { get; set; }
    public string WarningMessage { get; set; }
    public string DocumentNo { get; set; }
    public string DocumentType { get; set; }
}
