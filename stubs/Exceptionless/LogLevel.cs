// Stand-in for the Exceptionless client library: the log levels the code passes to CreateLog.
namespace Exceptionless.Logging;

public enum LogLevel
{
    Info,
    Warn,
    Error,
}
