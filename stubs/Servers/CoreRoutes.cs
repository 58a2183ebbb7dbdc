// Stand-in for the core service's integration settings (SolrabexCoreClient, core/*): the webhook
// settings it answers are the ones posted to it earlier, kept in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

public static class CoreRoutes
{
    private static readonly ConcurrentQueue<JsonObject> WebhookSettings = new();

    public static WebApplication MapCoreRoutes(this WebApplication app)
    {
        app.MapPost("core/integration-settings/webhook", (JsonObject setting) =>
        {
            WebhookSettings.Enqueue(setting);
            return Results.Json(setting);
        });
        app.MapGet("core/integration-settings/webhook", () => Results.Json(WebhookSettings.ToArray()));
        return app;
    }
}
