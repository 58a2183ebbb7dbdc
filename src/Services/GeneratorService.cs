/*
 * Sends document generation requests to a remote generator API through the named HttpClient
 * "GeneratorServiceClient". Each method first awaits InitAsync on the shared generator context,
 * then posts the import data as JSON, and most of them also post that context. Generate turns
 * every failure into a GenerateResult with IsSuccess false. The preview and regenerate methods
 * report exceptions to Exceptionless and rethrow them. Because the context instance is shared,
 * InitAsync must complete before its state is serialized into a request body.
 */
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels;
using valdaRia.Core.Domain.ViewModels;
using valdaRia.Core.Domain.ViewModels.JobTaskDetailHistory;
using valdaRia.Core.Domain;
using Exceptionless;
using ZonedDateTime;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;

namespace valdaRia.Core.Generator.Services;

public class GeneratorService : IGeneratorService
{
    private readonly IHttpClientFactory clientFactory;
    /// <summary>
    /// One context instance serves every call on this service; InitAsync fills it and the POST
    /// bodies serialize it as they find it.
    /// </summary>
    private readonly IGeneratorContext generatorContext;
    private readonly ILogger<GeneratorService> _logger;
    public GeneratorService(IHttpClientFactory clientFactory, IGeneratorContext generatorContext, ILogger<GeneratorService> logger)
    {
        this.clientFactory = clientFactory;
        this.generatorContext = generatorContext;
        _logger = logger;
    }

    /// <summary>
    /// Never throws from inside its try block: transport errors, error statuses and exceptions all
    /// come back as a GenerateResult with IsSuccess false and an ErrorMessage.
    /// </summary>
    public async Task<GenerateResult> Generate(DataImportModel dataImport, byte[]? pdfFile = null, byte[]? xmlFile = null, bool isBatch = false, bool fromQueue = false, EventUserImportModel? userImportModel = null, bool validateEmail = true, bool validateSms = true)
    {
        // Used only for logging. A null dataImport or an empty DeliveryModels list yields
        // "unknown", because Count on a null chain makes the comparison false.
        var eTaxNo = dataImport?.DeliveryModels?.Count > 0 ? dataImport.DeliveryModels[0].eTaxNo : "unknown";
        GenerateResult result = new();
        try
        {
            _logger.LogInformation("[Generate] Starting - eTaxNo: {ETaxNo}, isBatch: {IsBatch}, fromQueue: {FromQueue}", eTaxNo, isBatch, fromQueue);

            // Must finish before the POST, since generatorContext is serialized into the request
            // body.
            await generatorContext.InitAsync(dataImport, isBatch);
            _logger.LogInformation("[Generate] InitAsync completed - eTaxNo: {ETaxNo}", eTaxNo);

            HttpClient httpClient = clientFactory.CreateClient("GeneratorServiceClient");
            // A relative URI, so the named client must carry a base address.
            string requestUri = "api/Generator/generate";
            HttpResponseMessage response = await httpClient
                .PostAsJsonAsync(requestUri, new
                {
                    dataImport,
                    pdfFile,
                    xmlFile,
                    isBatch,
                    fromQueue,
                    userImportModel,
                    generatorContext
                });

            _logger.LogInformation("[Generate] API responded - eTaxNo: {ETaxNo}, statusCode: {StatusCode}", eTaxNo, response.StatusCode);

            if (response.IsSuccessStatusCode)
            {
                // A body that deserializes to null, such as the JSON literal null, becomes a
                // default GenerateResult.
                result = await response.Content.ReadFromJsonAsync<GenerateResult>() ?? new GenerateResult();

                _logger.LogInformation("[Generate] Deserialized result - eTaxNo: {ETaxNo}, isSuccess: {IsSuccess}", eTaxNo, result.IsSuccess);
            }
            else
            {
                // Handle non-success status codes
                var content = await response.Content.ReadAsStringAsync();
                result.IsSuccess = false;
                // The raw response text becomes the error message. An empty body becomes "Unknown
                // API Error".
                result.ErrorMessage = string.IsNullOrEmpty(content) ? "Unknown API Error" : content;

                _logger.LogWarning("[Generate] API error - eTaxNo: {ETaxNo}, statusCode: {StatusCode}, error: {Error}", eTaxNo, response.StatusCode, result.ErrorMessage);

                return result; // result.ErrorMessage now has the exact reason from API
            }

            return result;
        }
        catch (Exception ex)
        {
            // Any exception, including timeouts and JSON errors, is logged and reduced to its
            // Message in the result.
            _logger.LogError(ex, "[Generate] Exception - eTaxNo: {ETaxNo}", eTaxNo);
            result.IsSuccess = false;
            result.ErrorMessage = ex.Message;
            return result;
        }

    }

    /// <summary>
    /// Unlike Generate, this method throws on a non-success status through EnsureSuccessStatusCode.
    /// It can return null if the response body is JSON null.
    /// </summary>
    public async Task<GenerateResult> GeneratePreview(DataImportModel dataImport, byte[]? pdfFile = null)
    {
        try
        {
            await generatorContext.InitAsync(dataImport);

            HttpClient httpClient = clientFactory.CreateClient("GeneratorServiceClient");
            string requestUri = "api/Generator/generate-preview";
            HttpResponseMessage response = await httpClient
                .PostAsJsonAsync(requestUri, new
                {
                    dataImport,
                    pdfFile,
                    generatorContext
                });
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<GenerateResult>();
        }
        catch (HttpRequestException hex)
        {
            // Both catch blocks report and rethrow in the same way. An error status raises
            // HttpRequestException, so it lands here.
            hex.ToExceptionless().Submit();
            throw;
        }
        catch (Exception ex)
        {
            ex.ToExceptionless().Submit();
            throw;
        }
    }

    /// <summary>
    /// Same flow as GeneratePreview, but the request carries the raw template content in place of a
    /// PDF file.
    /// </summary>
    public async Task<GenerateResult> GeneratePdfmePreview(DataImportModel dataImport, string templateRawContent)
    {
        try
        {
            await generatorContext.InitAsync(dataImport);

            HttpClient httpClient = clientFactory.CreateClient("GeneratorServiceClient");
            string requestUri = "api/Generator/generate-pdfme-preview";
            HttpResponseMessage response = await httpClient
                .PostAsJsonAsync(requestUri, new
                {
                    dataImport,
                    templateRawContent,
                    generatorContext
                });
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<GenerateResult>();
        }
        catch (HttpRequestException hex)
        {
            hex.ToExceptionless().Submit();
            throw;
        }
        catch (Exception ex)
        {
            ex.ToExceptionless().Submit();
            throw;
        }
    }

    /// <summary>
    /// Only dataImport and isBatch go into this request body; the context is initialized but not
    /// posted.
    /// </summary>
    public async Task<GenerateResult> ReGenerate(DataImportModel dataImport, bool isBatch = false)
    {
        try
        {
            ExceptionlessClient.Default.CreateFeatureUsage("[ReGenerate]")
                .SetMessage("Starting ReGenerate")
                .AddObject(dataImport, "dataImport")
                .AddObject(isBatch, "isBatch")
                .AddTags("ReGenerate")
                .Submit();
            await generatorContext.InitAsync(dataImport, isBatch);

            HttpClient httpClient = clientFactory.CreateClient("GeneratorServiceClient");
            // Set on the freshly created client before its first request. A long regeneration
            // would otherwise be cut off by the client's configured timeout.
            httpClient.Timeout = TimeSpan.FromHours(8);  // Increase to 8 hours
            GenerateResult result = new();
            string requestUri = "api/Generator/re-generate";
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(requestUri, new { dataImport, isBatch });
            response.EnsureSuccessStatusCode();
            var resultReGenerate = await response.Content.ReadFromJsonAsync<GenerateResult>();
            ExceptionlessClient.Default.CreateFeatureUsage("[ReGenerate] Response")
                .AddObject(response.StatusCode, "StatusCode")
                .AddObject(resultReGenerate, "result")
                .Submit();
            // Only the success flag and message are copied. A null response body gives IsSuccess
            // false and an empty message.
            result.IsSuccess = resultReGenerate?.IsSuccess ?? false;
            result.ErrorMessage = resultReGenerate?.ErrorMessage ?? "";

            return result;
        }
        catch (HttpRequestException hex)
        {
            hex.ToExceptionless().Submit();
            throw;
        }
        catch (Exception ex)
        {
            ex.ToExceptionless().Submit();
            throw;
        }
    }
}
