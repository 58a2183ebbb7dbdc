using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.DocOne;

/// <summary>
/// Registers one archived file with DocOne (ProcessTaskDocOneCommandHandler records it).
/// </summary>
public class ProcessTaskDocOneCommand : Command
{
    public ProcessTaskDocOneCommand(string eTaxNo, DocOneFile docOneFile)
    {
        ETaxNo = eTaxNo;
        DocOneFile = docOneFile;
    }

    public string ETaxNo { get; set; }
    public DocOneFile DocOneFile { get; set; }

    public override bool IsValid() => true;
}
