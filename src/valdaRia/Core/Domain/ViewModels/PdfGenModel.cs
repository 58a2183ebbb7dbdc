using valdaRia.Core.Domain.Models;

namespace valdaRia.Core.Domain.ViewModels;

/// <summary>
/// One document with what its PDF shows beside it, in the chosen language.
/// </summary>
public class PdfGenModel
{
    public Document Document { get; set; }
    public string LanguageType { get; set; }
    public string Logo { get; set; }
    public string SellerAddress { get; set; }
    public string BuyerAddress { get; set; }
    public PhrasePdfMake Phrase { get; set; }
}
