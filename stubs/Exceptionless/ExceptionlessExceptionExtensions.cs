// Stand-in for the Exceptionless client library: turns an exception into an event of the default client.
namespace Exceptionless;

public static class ExceptionlessExceptionExtensions
{
    public static EventBuilder ToExceptionless(this Exception exception)
    {
        return ExceptionlessClient.Default.CreateException(exception);
    }
}
