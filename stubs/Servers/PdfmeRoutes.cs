// Stand-in for the PDFME renderer (PdfServiceClient, api/pdfme/generate-preview): answers a
// GenerateResult with a one-page PDF naming the documents of the request and the template's size.
using System.Text.Json.Nodes;

public static class PdfmeRoutes
{
    public static WebApplication MapPdfmeRoutes(this WebApplication app)
    {
        app.MapPost("api/pdfme/generate-preview", (JsonObject body) =>
            PdfRoutes.Render($"PDFME template of {((string?)body["templateRawContent"])?.Length} characters", body));
        return app;
    }
}
