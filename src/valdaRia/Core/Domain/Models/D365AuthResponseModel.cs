/*
 * Reads the access_token field of a JSON response through System.Text.Json.
 */
using System.Text.Json.Serialization;

namespace valdaRia.Core.Domain.Models;

public class D365AuthResponseModel
{
    [JsonPropertyName("access_token")]
    public string AccessToken { get; set; }
}
