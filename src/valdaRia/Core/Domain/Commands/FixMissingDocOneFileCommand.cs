using valdaRia.Domain.Core.Commands;

namespace valdaRia.Core.Domain.Commands;

/// <summary>
/// Sends the files of one document to DocOne again.
/// </summary>
public class FixMissingDocOneFileCommand : Command
{
    public string ETaxNo { get; set; }
    public string DocumentNo { get; set; }

    public override bool IsValid()
    {
        return !string.IsNullOrWhiteSpace(ETaxNo) && !string.IsNullOrWhiteSpace(DocumentNo);
    }
}
