using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Services
{
    /// <summary>
    /// Defines methods for XML signing operations.
    /// </summary>
    public interface IXmlSigner
    {
        /// <summary>
        /// Signs an XML document asynchronously and returns the signed binary data.
        /// </summary>
        /// <param name="customerCode">The customer code associated with the XML document.</param>
        /// <param name="inputBinary">The XML binary data to be signed.</param>
        /// <returns>A task that represents the asynchronous signing operation, containing the signed XML binary data.</returns>
        Task<byte[]> SignAsync(string customerCode, byte[] inputBinary);
    }
}
