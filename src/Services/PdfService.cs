/*
 * Calls a remote PDF API through the named HttpClient "PdfServiceClient" to generate, preview and
 * regenerate PDFs. Every method except GeneratePdfA3 first awaits InitAsync on the shared
 * generator context before posting. All requests use System.Text.Json with reference preservation.
 * On any failure each method reports to Exceptionless, with the import data where one is present,
 * and rethrows.
 */
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Core.Domain.ViewModels;
using Exceptionless;
using ZonedDateTime;
using Mapster;
using System.Net.Http.Json;

namespace valdaRia.Core.Generator.Services;

public class PdfService : IPdfService
{
    /// <summary>
    /// A shared context: InitAsync fills it and each request body serializes it.
    /// </summary>
    private readonly IGeneratorContext generatorContext;
    private readonly IHttpClientFactory httpClientFactory;

    public PdfService(IHttpClientFactory httpClientFactory, IGeneratorContext generatorContext)
    {
        this.httpClientFactory = httpClientFactory;
        this.generatorContext = generatorContext;
    }

    /// <summary>
    /// Returns null if the response body is JSON null, and throws on a non-success status.
    /// </summary>
    public async Task<GeneratePdfResult> GeneratePdf(DataImportModel dataImport, byte[]? pdfFile = null)
    {
        try
        {
            await generatorContext.InitAsync(dataImport);

            HttpClient httpClient = httpClientFactory.CreateClient("PdfServiceClient");
            // ReferenceHandler.Preserve writes $id and $ref metadata, so shared or cyclic
            // references in the import data or context serialize without a cycle error. The
            // receiving API must read that format.
            HttpResponseMessage response = await httpClient
                .PostAsJsonAsync(
                    "api/pdf/generate",
                    new { dataImport, generatorContext, pdfFile }, 
                    new System.Text.Json.JsonSerializerOptions
                    {
                        ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.Preserve,
                        WriteIndented = false
                    }
                );
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<GeneratePdfResult>();
        }
        catch (Exception ex)
        {
            // DataImport is attached so the failing input can be inspected alongside the
            // exception.
            ex.ToExceptionless()
              .SetMessage("Error generating PDF")
              .AddObject(dataImport, "DataImport")
              .Submit();
            throw;
        }
    }

    /// <summary>
    /// Identical to GeneratePdf except for the endpoint, generate-preview.
    /// </summary>
    public async Task<GeneratePdfResult> GeneratePdfPreview(DataImportModel dataImport, byte[]? pdfFile = null)
    {
        try
        {
            await generatorContext.InitAsync(dataImport);

            HttpClient httpClient = httpClientFactory.CreateClient("PdfServiceClient");
            HttpResponseMessage response = await httpClient
                .PostAsJsonAsync(
                    "api/pdf/generate-preview",
                    new { dataImport, generatorContext, pdfFile },
                    new System.Text.Json.JsonSerializerOptions
                    {
                        ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.Preserve,
                        WriteIndented = false
                    }
                );
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<GeneratePdfResult>();
        }
        catch (Exception ex)
        {
            ex.ToExceptionless()
              .SetMessage("Error generating PDF")
              .AddObject(dataImport, "DataImport")
              .Submit();
            throw;
        }
    }

    /// <summary>
    /// Does not call InitAsync, so generatorContext is serialized with whatever state the last
    /// initialization left. It posts the file names, folders and PDF bytes to the same
    /// generate-preview endpoint that GeneratePdfPreview uses.
    /// </summary>
    public async Task<byte[]> GeneratePdfA3(string basePath, string dateFolder, string templateNo, string documentCode, string pdfFilename, string xmlFilename, byte[] filePdf)
    {
        try
        {
            HttpClient httpClient = httpClientFactory.CreateClient("PdfServiceClient");
            HttpResponseMessage response = await httpClient
                .PostAsJsonAsync(
                    "api/pdf/generate-preview",
                    new { basePath, dateFolder, templateNo, documentCode, pdfFilename, xmlFilename, filePdf, generatorContext },
                    new System.Text.Json.JsonSerializerOptions
                    {
                        ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.Preserve,
                        WriteIndented = false
                    }
                );
            response.EnsureSuccessStatusCode();

            // System.Text.Json reads byte[] from a base64 string, so the endpoint must answer with
            // one. A JSON null gives a null array.
            return await response.Content.ReadFromJsonAsync<byte[]>();
        }
        catch (Exception ex)
        {
            ex.ToExceptionless()
              .SetMessage("Error generating PDF")
              .Submit();
            throw;
        }
    }

    /// <summary>
    /// Posts only the import data and context, with no PDF bytes, to the re-generate endpoint.
    /// </summary>
    public async Task<GeneratePdfResult> ReGeneratePdf(DataImportModel dataImport)
    {
        try
        {
            await generatorContext.InitAsync(dataImport);

            HttpClient httpClient = httpClientFactory.CreateClient("PdfServiceClient");
            HttpResponseMessage response = await httpClient
                .PostAsJsonAsync(
                    "api/pdf/re-generate",
                    new { dataImport, generatorContext },
                    new System.Text.Json.JsonSerializerOptions
                    {
                        ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.Preserve,
                        WriteIndented = false
                    }
                );
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<GeneratePdfResult>();
        }
        catch (Exception ex)
        {
            ex.ToExceptionless()
              .SetMessage("Error generating PDF")
              .AddObject(dataImport, "DataImport")
              .Submit();
            throw;
        }
    }
}
