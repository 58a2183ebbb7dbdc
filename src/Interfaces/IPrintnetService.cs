using valdaRia.Core.Generator.ViewModels.PrintNet;

namespace valdaRia.Core.Generator.Interfaces;

/// <summary>
/// Workflow parameter lookups and document generation through the print API. Parameter results are
/// cached per workflow and version for an hour.
/// </summary>
public interface IPrintnetService
{
    /// <summary>
    /// Retrieves the workflow parameters asynchronously from Database.
    /// </summary>
    /// <param name="workflow">The workflow to retrieve parameters for.</param>
    /// <returns>The workflow parameters.</returns>
    public Task<PNetParameter[]> GetParameterInternalAsync(string workflow, PrintNetVersion version = PrintNetVersion.V8);

    /// <summary>
    /// Generates the workflow with the specified version, path, and parameters.
    /// </summary>
    /// <param name="version">The PrintNET version to generate the workflow for.</param>
    /// <param name="workflowPath">The path to the workflow.</param>
    /// <param name="parameters">The parameters for the workflow.</param>
    /// <returns>The generated workflow.</returns>
    public Task<WorkflowGenerateResponse> GenerateAsync(PrintNetVersion version, string workflowPath, PNetParameter[] parameters);
}
