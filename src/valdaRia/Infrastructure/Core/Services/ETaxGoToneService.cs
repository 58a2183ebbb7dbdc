using System.Net.Http.Json;
using valdaRia.Delivery.Domain.Interfaces;
using valdaRia.Delivery.Domain.Models.TOne;

namespace valdaRia.Infrastructure.Core.Services;

/// <summary>
/// Reserves DocOne ids at the T-One service (named client "valdaRia.TOne.API").
/// </summary>
public class ETaxGoToneService(IHttpClientFactory httpClientFactory) : IETaxGoToneService
{
    public async Task<DocOneRequestDocOneIdResult> DocOneRequestDocOneId(DocOneRequestDocOneIdRequest request)
    {
        var response = await httpClientFactory.CreateClient("valdaRia.TOne.API").PostAsJsonAsync("docone/request-docone-id", request);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<DocOneRequestDocOneIdResult>();
    }
}
