/*
 * Parameter text stored for one workflow path, and the path is its key.
 */
#nullable disable

namespace valdaRia.Domain.Core.Models;

public class PrintNetParameter
{
    public string WorkflowPath { get; set; }
    public string Parameter { get; set; }
}
