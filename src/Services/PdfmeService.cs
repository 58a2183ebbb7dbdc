/*
 * Requests a pdfme-based PDF preview from the remote API behind "PdfServiceClient", posting the
 * import data and raw template content. Unlike the other services it never rethrows: any failure
 * comes back as a GenerateResult with a null Pdf and a prefixed error message.
 */
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Core.Domain.ViewModels;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace valdaRia.Core.Generator.Services;

public class PdfmeService : IPdfmeService
{
    private readonly IHttpClientFactory httpClientFactory;

    public PdfmeService(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// No generator context is used here; only the data and the template travel in the request.
    /// </summary>
    public async Task<GenerateResult> GeneratePreview(DataImportModel dataImport, string templateRawContent)
    {
        try
        {
            var httpClient = httpClientFactory.CreateClient("PdfServiceClient");

            var requestBody = new
            {
                dataImport,
                templateRawContent
            };

            // Reference preservation adds $id/$ref metadata, so repeated object references in
            // dataImport serialize without a cycle error.
            var options = new JsonSerializerOptions
            {
                ReferenceHandler = ReferenceHandler.Preserve,
                WriteIndented = false
            };

            var response = await httpClient.PostAsJsonAsync("api/pdfme/generate-preview", requestBody, options);
            response.EnsureSuccessStatusCode();

            // Can return null if the body is JSON null.
            return await response.Content.ReadFromJsonAsync<GenerateResult>();
        }
        catch (Exception ex)
        {
            // Failures, including error statuses raised by EnsureSuccessStatusCode, become a
            // result instead of an exception. IsSuccess keeps its default value.
            return new GenerateResult
            {
                Pdf = null,
                ErrorMessage = $"pdfme PDF generation failed: {ex.Message}"
            };
        }
    }
}
