using valdaRia.Domain.Core.Enums;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.Services
{
    /// <summary>
    /// Defines methods for PDF signing operations.
    /// </summary>
    public interface IPdfSigner
    {
        /// <summary>
        /// Signs a PDF asynchronously and returns the signed binary data.
        /// </summary>
        /// <param name="bytes">The PDF binary data to be signed.</param>
        /// <param name="customerCode">The customer code for identification.</param>
        /// <param name="password">The password for the PDF.</param>
        /// <param name="signatureAppearanceId">The ID of the signature appearance.</param>
        /// <returns>A task that represents the asynchronous signing operation, containing the signed PDF binary data.</returns>
        Task<byte[]> SignAsync(byte[] bytes, string customerCode, string password, int signatureAppearanceId);

        /// <summary>
        /// Sets the timestamp server URL for the signing operation.
        /// </summary>
        /// <param name="url">The URL of the timestamp server to be used for signing.</param>
        void SetTimestampServer(string url);
    }
}
