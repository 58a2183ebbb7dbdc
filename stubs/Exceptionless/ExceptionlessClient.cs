// Stand-in for the Exceptionless client library: the client whose events are written to standard error.
namespace Exceptionless;

public class ExceptionlessClient
{
    public static ExceptionlessClient Default { get; } = new();

    private ExceptionlessClient()
    {
    }

    internal void Write(string line)
    {
        Console.Error.WriteLine(line);
    }
}
