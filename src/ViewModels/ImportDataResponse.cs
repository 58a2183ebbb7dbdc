using System.Collections.Generic;

namespace valdaRia.Core.Generator.ViewModels;

/// <summary>
/// Import outcome with a validity flag, error text, an ETaxNo value and a document-id list that the
/// constructor sets to an empty list.
/// </summary>
public class ImportDataResponse
{
    public ImportDataResponse()
    {
        DocumentId = new List<string>();
    }

    public bool IsValidate { get; set; }
    public string ErrorMessage { get; set; }
    public string ETaxNo { get; set; }
    public List<string> DocumentId { get; set; }
}
