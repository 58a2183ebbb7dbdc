/*
 * Request body that GenerateAsync serializes with Newtonsoft.Json. The constructor stores the
 * values as given, and Parameters accepts the array passed in.
 */
namespace valdaRia.Core.Generator.ViewModels.PrintNet;

public class WorkflowGenerateReqeust
{
    public WorkflowGenerateReqeust(PrintNetVersion version, string workflowPath, IEnumerable<PNetParameter> parameters)
    {
        Version = version;
        WorkflowPath = workflowPath;
        Parameters = parameters;
    }

    public PrintNetVersion Version { get; set; }
    public string WorkflowPath { get; set; }
    public IEnumerable<PNetParameter> Parameters { get; set; }
}
