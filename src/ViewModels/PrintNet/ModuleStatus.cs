/*
 * Holds the outcome for one module in a generation reply, which GetErrorMessage reads.
 */
namespace valdaRia.Core.Generator.ViewModels.PrintNet
{
    public class ModuleStatus
    {
        public ModuleStatus() { }

        public bool IsSuccess { get; set; }
        public string ModuleName { get; set; }
        public string Message { get; set; }
    }
}
