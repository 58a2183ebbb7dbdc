// Stand-in for the remote generator (GeneratorServiceClient, api/Generator/generate, generate-preview,
// generate-pdfme-preview, re-generate): a renderer that answers a GenerateResult made from the request,
// a one-page PDF naming the documents it got, and makes the day's output folder of the generator
// context, where the generator's files go.
using System.Text.Json.Nodes;

public static class GeneratorRoutes
{
    public static WebApplication MapGeneratorRoutes(this WebApplication app)
    {
        app.MapPost("api/Generator/generate", (JsonObject body, ILogger<WebApplication> log) =>
        {
            log.LogInformation("generate {ETaxNo}: {Documents} documents, isBatch {IsBatch}, fromQueue {FromQueue}",
                body["dataImport"]?["DeliveryModels"]?[0]?["eTaxNo"], body["dataImport"]?["DeliveryModels"]?.AsArray().Sum(d => d?["Documents"]?.AsArray().Count),
                body["isBatch"], body["fromQueue"]);
            if ((string?)body["generatorContext"]?["outputPathToday"] is { Length: > 0 } today)
            {
                Directory.CreateDirectory(today);
            }

            return PdfRoutes.Render("Generated", body);
        });
        app.MapPost("api/Generator/generate-preview", (JsonObject body) => PdfRoutes.Render("Preview", body));
        app.MapPost("api/Generator/generate-pdfme-preview", (JsonObject body) =>
            PdfRoutes.Render($"PDFME preview, template of {((string?)body["templateRawContent"])?.Length} characters", body));
        app.MapPost("api/Generator/re-generate", (JsonObject body) => PdfRoutes.Render("Regenerated", body));
        return app;
    }
}
