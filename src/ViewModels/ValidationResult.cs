/*
 * Overall validation result. It is false by default, with an empty error message and an empty
 * per-document item list ready for appending.
 */
using System.Collections.Generic;

namespace valdaRia.Core.Generator.ViewModels;

public class ValidationResult
{
    public ValidationResult()
    {
        Validate = false;
        ErrorMessage = string.Empty;
        Items = new List<ValidationItemResult>();
    }

    public bool Validate { get; set; }
    public string ErrorMessage { get; set; }
    public List<ValidationItemResult> Items { get; set; }
}
