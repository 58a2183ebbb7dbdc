// Stand-in for the Exceptionless client library: the event builders the code starts from the client.
using Exceptionless.Logging;

namespace Exceptionless;

public static class ExceptionlessClientExtensions
{
    public static EventBuilder CreateLog(this ExceptionlessClient client, string message)
    {
        return new EventBuilder(client, "log") { Level = LogLevel.Info }.SetMessage(message);
    }

    public static EventBuilder CreateLog(this ExceptionlessClient client, string source, string message)
    {
        return client.CreateLog(message).SetSource(source);
    }

    public static EventBuilder CreateLog(this ExceptionlessClient client, string message, LogLevel level)
    {
        return new EventBuilder(client, "log") { Level = level }.SetMessage(message);
    }

    public static EventBuilder CreateLog(this ExceptionlessClient client, string source, string message, LogLevel level)
    {
        return client.CreateLog(message, level).SetSource(source);
    }

    public static EventBuilder CreateFeatureUsage(this ExceptionlessClient client, string feature)
    {
        return new EventBuilder(client, "usage").SetSource(feature);
    }

    public static EventBuilder CreateException(this ExceptionlessClient client, Exception exception)
    {
        return new EventBuilder(client, "error") { Level = LogLevel.Error, Exception = exception }.SetMessage(exception.Message);
    }
}
