/*
 * Resolves PrintNet workflow parameters and requests workflow generation through the "printapi"
 * named HTTP client. A parameter lookup checks the in-memory cache first. On a miss it reads the
 * database row for the workflow path, and it falls back to the HTTP API when that row is missing
 * or its Parameter text is empty. Both lookup paths use one cache key per workflow and version, so
 * a result stored by either path is returned by the other for an hour. Generation results are not
 * cached, so each call posts to the API.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.ViewModels.PrintNet;
using valdaRia.Domain.Core.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace valdaRia.Core.Generator.Services;

public class PrintnetService : IPrintnetService
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly IMemoryCache memoryCache;
    private readonly ValdaRiaDbContext dbContext;

    /// <summary>
    /// Binds response properties regardless of casing; for example, "isSuccess" fills IsSuccess.
    /// </summary>
    private static readonly JsonSerializerOptions jsonSerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    public PrintnetService(IHttpClientFactory httpClientFactory, IMemoryCache memoryCache, ValdaRiaDbContext dbContext)
    {
        this.httpClientFactory = httpClientFactory;
        this.memoryCache = memoryCache;
        this.dbContext = dbContext;
    }

    public async Task<PNetParameter[]> GetParameterInternalAsync(string workflow, PrintNetVersion version = PrintNetVersion.V8)
    {
        string cacheKey = CacheKey(workflow, version);
        if (memoryCache.TryGetValue(cacheKey, out PNetParameter[] parameters))
        {
            return parameters;
        }

        // The row is matched on WorkflowPath alone, so the version only affects the cache key.
        PrintNetParameter printNetParameter = await dbContext.PrintNetParameters.FirstOrDefaultAsync(w => w.WorkflowPath == workflow);
        // A missing row or empty Parameter text falls through to the API lookup, which caches its
        // own result.
        if (printNetParameter == null || string.IsNullOrEmpty(printNetParameter.Parameter))
        {
            return await GetParameterAsync(workflow, version);
        }

        parameters = JsonSerializer.Deserialize<PNetParameter[]>(printNetParameter.Parameter, jsonSerializerOptions);
        memoryCache.Set(cacheKey, parameters, TimeSpan.FromHours(1));

        return parameters;
    }

    public async Task<PNetParameter[]> GetParameterAsync(string workflow, PrintNetVersion version = PrintNetVersion.V8)
    {
        string cacheKey = CacheKey(workflow, version);
        if (memoryCache.TryGetValue(cacheKey, out PNetParameter[] parameters))
        {
            return parameters;
        }

        using HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, "workflow/parameters")
        {
            Content = new StringContent(JObject.FromObject(new { Workflow = workflow }).ToString(Formatting.None), System.Text.Encoding.UTF8, "application/json")
        };

        using HttpClient client = httpClientFactory.CreateClient("printapi");
        using HttpResponseMessage res = await client.SendAsync(req);
        // A non-success status throws here, so nothing is cached for a failed call.
        res.EnsureSuccessStatusCode();

        parameters = JsonSerializer.Deserialize<PNetParameter[]>(await res.Content.ReadAsStringAsync(), jsonSerializerOptions);

        // A null or empty result is returned without caching, so the next call asks the API again.
        if (parameters == null || parameters.Length == 0)
        {
            return parameters;
        }

        memoryCache.Set(cacheKey, parameters, TimeSpan.FromHours(1));

        return parameters;
    }

    /// <summary>
    /// Posts the version, workflow path and parameters as a single Newtonsoft-serialized JSON body,
    /// and a non-success status throws.
    /// </summary>
    public async Task<WorkflowGenerateResponse> GenerateAsync(PrintNetVersion version, string workflowPath, PNetParameter[] parameters)
    {
        using HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, "workflow/generate")
        {
            Content = new StringContent(JsonConvert.SerializeObject(new WorkflowGenerateReqeust(version, workflowPath, parameters)), System.Text.Encoding.UTF8, "application/json")
        };

        using HttpClient client = httpClientFactory.CreateClient("printapi");
        using HttpResponseMessage res = await client.SendAsync(req);
        res.EnsureSuccessStatusCode();

        return JsonSerializer.Deserialize<WorkflowGenerateResponse>(await res.Content.ReadAsStringAsync(), jsonSerializerOptions);
    }

    /// <summary>
    /// Example: workflow "a/b" with V8 gives the key "printnet_parameters_a/b_V8".
    /// </summary>
    private static string CacheKey(string workflow, PrintNetVersion version) => $"printnet_parameters_{workflow}_{version}";
}
