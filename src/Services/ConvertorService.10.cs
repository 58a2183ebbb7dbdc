using valdaRia.Core.Generator.Interfaces;

namespace valdaRia.Core.Generator.Services
{
    public partial class ConvertorService : IConvertorService
    {
    }
}
