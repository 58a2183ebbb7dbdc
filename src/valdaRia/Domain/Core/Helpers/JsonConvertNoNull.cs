/*
 * Wraps Newtonsoft.Json's JsonConvert with one shared settings object whose
 * NullValueHandling.Ignore leaves null members out when serializing and skips null JSON values
 * when deserializing, so those target members keep their default values.
 */
using Newtonsoft.Json;

namespace valdaRia.Domain.Core.Helpers;

/// <summary>
/// Newtonsoft.Json conversion that leaves out null values.
/// </summary>
public static class JsonConvertNoNull
{
    private static readonly JsonSerializerSettings settings = new()
    {
        NullValueHandling = NullValueHandling.Ignore
    };

    public static string SerializeObject(object value)
    {
        return JsonConvert.SerializeObject(value, settings);
    }

    public static T DeserializeObject<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json, settings);
    }
}
