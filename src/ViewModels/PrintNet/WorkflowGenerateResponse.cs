/*
 * Holds the generation reply and builds error text from its message and the outcome of each
 * module.
 */
using System.Text;
using valdaRia.Core.Generator.ViewModels.PrintNet;

namespace valdaRia.Core.Generator.ViewModels.PrintNet;

public class WorkflowGenerateResponse
{
    public bool IsSuccess { get; set; }
    public int TaskId { get; set; }
    public byte[] SimpleFile { get; set; }
    public string Message { get; set; }
    public List<ModuleStatus> Modules { get; set; }

    public string GetErrorMessage()
    {
        StringBuilder sb = new StringBuilder();
        if (!string.IsNullOrEmpty(Message))
        {
            sb.AppendLine(Message);
        }

        // When Modules is null, the result is only the message line.
        if (Modules != null)
        {
            foreach (ModuleStatus moduleStatus in Modules)
            {
                // Each entry is appended as "name:bool => message" with no separator between
                // entries; for example, "Merge:False => missing file".
                sb.AppendFormat("{0}:{1} => {2}", moduleStatus.ModuleName, moduleStatus.IsSuccess, moduleStatus.Message);
            }
        }

        return sb.ToString();
    }
}
