/*
 * Result flag with messages; IsSuccess has three states: null, true and false.
 */
namespace valdaRia.Core.Domain.Models;

public class Response
{
    public bool? IsSuccess { get; set; }
    public string ErrorMessage { get; set; }
    public string WarningMessage { get; set; }
}
