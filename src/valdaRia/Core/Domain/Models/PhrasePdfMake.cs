namespace valdaRia.Core.Domain.Models;

/// <summary>
/// PDF phrases read from Template/phraseLanguage.json.
/// </summary>
public class PhrasePdfMake
{
}
