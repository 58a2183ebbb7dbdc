using System.Net;
using System.Net.Http.Json;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Core.Domain.Models;

namespace valdaRia.Infrastructure.Core.Services;

/// <summary>
/// Looks up a document's stored XML in the object store (named client "CloudFlareClient").
/// </summary>
public class CloudFlareService(IHttpClientFactory httpClientFactory) : ICloudFlareService
{
    public async Task<CloudFlareFileInfo> GetCloudFlareFile(string eTaxNo, string documentNo, string companyCode)
    {
        var response = await httpClientFactory.CreateClient("CloudFlareClient")
            .GetAsync($"xml/{Uri.EscapeDataString(companyCode)}/{Uri.EscapeDataString(eTaxNo)}/{Uri.EscapeDataString(documentNo)}");
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<CloudFlareFileInfo>();
    }
}
