// Stand-in for the Exceptionless client library: collects one event and on Submit writes it as one
// line (type, level, source, message, tags, properties, exception) to the client's output.
using System.Text;
using Exceptionless.Logging;
using Newtonsoft.Json;

namespace Exceptionless;

public class EventBuilder
{
    private const int MaxValueLength = 4000;

    private static readonly JsonSerializerSettings JsonSettings = new()
    {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        MaxDepth = 8,
    };

    private readonly ExceptionlessClient client;
    private readonly string type;
    private readonly List<string> tags = new();
    private readonly Dictionary<string, object?> properties = new();
    private string? message;
    private string? source;
    private bool critical;

    internal EventBuilder(ExceptionlessClient client, string type)
    {
        this.client = client;
        this.type = type;
    }

    internal LogLevel? Level { get; set; }

    internal Exception? Exception { get; set; }

    public EventBuilder SetMessage(string message)
    {
        this.message = message;
        return this;
    }

    public EventBuilder SetSource(string source)
    {
        this.source = source;
        return this;
    }

    public EventBuilder AddTags(params string[] tags)
    {
        foreach (var tag in tags)
        {
            if (!string.IsNullOrWhiteSpace(tag) && !this.tags.Contains(tag))
            {
                this.tags.Add(tag);
            }
        }

        return this;
    }

    public EventBuilder SetProperty(string name, object? value)
    {
        properties[name] = value;
        return this;
    }

    public EventBuilder AddObject(object? data, string? name = null)
    {
        properties[name ?? data?.GetType().Name ?? "null"] = data;
        return this;
    }

    public EventBuilder MarkAsCritical()
    {
        critical = true;
        return this;
    }

    /// <summary>
    /// This Submit only formats the event as one line and writes it through the client to standard
    /// error. The Exceptionless client instead queues the event and sends it to its server.
    /// </summary>
    public void Submit()
    {
        var line = new StringBuilder();
        line.Append("[exceptionless] ").Append(DateTimeOffset.UtcNow.ToString("O")).Append(' ').Append(type);
        if (Level is not null)
        {
            line.Append(' ').Append(Level.Value.ToString().ToUpperInvariant());
        }

        if (critical)
        {
            line.Append(" CRITICAL");
        }

        if (source is not null)
        {
            line.Append(" source=").Append(OneLine(source));
        }

        if (message is not null)
        {
            line.Append(" message=").Append(OneLine(message));
        }

        if (tags.Count > 0)
        {
            line.Append(" tags=[").Append(string.Join(",", tags)).Append(']');
        }

        foreach (var (name, value) in properties)
        {
            line.Append(' ').Append(name).Append('=').Append(Format(value));
        }

        if (Exception is not null)
        {
            line.Append(" exception=").Append(OneLine(Exception.ToString()));
        }

        client.Write(line.ToString());
    }

    private static string Format(object? value)
    {
        string text;
        try
        {
            text = value is string s ? s : JsonConvert.SerializeObject(value, JsonSettings);
        }
        catch (Exception ex)
        {
            text = $"<{value?.GetType().Name}: {ex.Message}>";
        }

        text = OneLine(text);
        return text.Length > MaxValueLength ? text[..MaxValueLength] + "..." : text;
    }

    private static string OneLine(string text)
    {
        return text.Replace("\r", string.Empty).Replace("\n", " | ");
    }
}
