/*
 * Carries an endpoint string and an integer timeout; no unit is fixed here.
 */
namespace valdaRia.Core.Generator.ViewModels.PrintNet
{
    public class PrintnetApiSetting
    {
        public string Endpoint { get; set; }
        public int Timeout { get; set; }
    }
}
