/*
 * Declares XML validation that returns a string result, along with an asynchronous step that
 * preloads the schemas.
 */
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Interfaces
{
    public interface IXmlSchemaValidationService
    {
        Task<string> ValidateAsync(string xmlString);
        Task PreloadSchemasAsync();
    }
}
