// Stand-in for TKSLibrary (not served by any registry): object helpers.
using System.Reflection;

namespace TKSLibrary;

public static class ObjectHelper
{
    /// <summary>
    /// Trims, in place, every public readable and writable string property of the object (not of
    /// nested objects), and returns the same object.
    /// </summary>
    public static T TrimAllString<T>(T obj)
    {
        if (obj is null)
        {
            return obj;
        }

        var stringProperties = obj.GetType()
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.PropertyType == typeof(string) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
        foreach (var property in stringProperties)
        {
            if (property.GetValue(obj) is string value)
            {
                property.SetValue(obj, value.Trim());
            }
        }

        return obj;
    }
}
