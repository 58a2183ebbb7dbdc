/*
 * Names a workflow, and Version defaults to Latest, which equals V8.
 */
namespace valdaRia.Core.Generator.ViewModels.PrintNet
{
    public class GetWorkflowParameterRequest
    {
        public string WorkflowName { get; set; }
        public PrintNetVersion Version { get; set; } = PrintNetVersion.Latest;
    }
}
