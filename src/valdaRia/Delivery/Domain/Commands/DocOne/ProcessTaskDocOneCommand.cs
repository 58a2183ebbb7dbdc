using valdaRia.Delivery.Domain.Models.TOne;
using valdaRia.Domain.Core.Commands;

namespace valdaRia.Delivery.Domain.Commands.DocOne;

/// <summary>
/// Registers one archived file with DocOne; its handler lives in the delivery service.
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
