namespace valdaRia.Core.Generator.ViewModels;

/// <summary>
/// Holds a generation outcome, error text, PDF bytes and print quantity, with no constructor
/// defaults.
/// </summary>
public class GenerateResult
{
    public bool IsSuccess { get; set; }
    public string ErrorMessage { get; set; }
    public byte[] Pdf { get; set; }
    public int PrintQty { get; set; }
}
