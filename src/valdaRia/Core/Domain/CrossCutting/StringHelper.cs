namespace valdaRia.Core.Domain.CrossCutting;

public static class StringHelper
{
    /// <summary>
    /// Doubles every double quote in the string properties of obj and turns null strings into "",
    /// so the values can sit in quoted CSV fields. obj is changed in place and returned; for a
    /// collection, each of its items is.
    /// </summary>
    public static T ReplaceAllDoubleQuote<T>(this T obj)
    {
        if (obj == null)
        {
            return obj;
        }

        if (obj is System.Collections.IEnumerable items and not string)
        {
            foreach (var item in items)
            {
                item.ReplaceAllDoubleQuote();
            }

            return obj;
        }

        foreach (var p in obj.GetType().GetProperties())
        {
            if (p.PropertyType != typeof(string) || !p.CanRead || !p.CanWrite || p.GetIndexParameters().Length > 0)
            {
                continue;
            }

            var value = (string)p.GetValue(obj);
            p.SetValue(obj, value == null ? "" : value.Replace("\"", "\"\""));
        }

        return obj;
    }
}
