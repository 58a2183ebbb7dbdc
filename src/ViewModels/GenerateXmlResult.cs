/*
 * Result of XML generation; it starts unsuccessful with null messages and StatusCode 0 until a
 * caller fills them in.
 */
namespace valdaRia.Core.Generator.ViewModels;

public class GenerateXmlResult
{
    public GenerateXmlResult()
    {
        IsSuccess = false;
        ErrorMessage = null;
        WarningMessage = null;
        StatusCode = 0;
    }

    public bool IsSuccess { get; set; }
    public string ErrorMessage { get; set; }
    public string WarningMessage { get; set; }
    public int StatusCode { get; set; }
}
