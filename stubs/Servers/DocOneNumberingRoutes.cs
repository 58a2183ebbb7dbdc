// Stand-in for the DocOne numbering of the T-One service (IETaxGoToneService, named client
// "valdaRia.TOne.API"): each request reserves RequestQty ids under a new task id.
using System.Text.Json.Nodes;

public static class DocOneNumberingRoutes
{
    private static long lastTaskId;

    public static WebApplication MapDocOneNumberingRoutes(this WebApplication app)
    {
        app.MapPost("docone/request-docone-id", (JsonObject request) =>
            request["requestQty"]?.GetValue<int>() is not > 0
                ? Results.BadRequest("A positive requestQty is required.")
                : Results.Ok(new { TaskId = Interlocked.Increment(ref lastTaskId) }));
        return app;
    }
}
