// Stand-in for the remote XML service (named client "XmlServiceClient", api/Generator/*-xml): it
// checks the request as the generator would before writing XML (documents present, each with an
// ExchangedDocument.Id, a given XML file well-formed) and answers a GenerateXmlResult; it writes no XML.
using System.Text.Json.Nodes;
using System.Xml;

public static class XmlServiceRoutes
{
    public static WebApplication MapXmlServiceRoutes(this WebApplication app)
    {
        app.MapPost("api/Generator/generate-xml", (JsonObject body) => Generate(body["DataImport"], body["XmlFile"]?.GetValue<string>()));
        app.MapPost("api/Generator/re-generate-xml", (JsonObject body) => Generate(body["DataImport"], null));
        app.MapPost("api/Generator/re-generate-xml-v2", (JsonObject body) =>
            string.IsNullOrEmpty(body["EtaxNo"]?.GetValue<string>()) || string.IsNullOrEmpty(body["DocumentNo"]?.GetValue<string>())
                ? Result("EtaxNo and DocumentNo are required.")
                : Result(null));
        return app;
    }

    private static IResult Generate(JsonNode? dataImport, string? xmlFile)
    {
        // The client sends with ReferenceHandler.Preserve: lists come as { "$id", "$values" }.
        var documents = PdfRoutes.Values(dataImport?["DeliveryModels"]).SelectMany(d => PdfRoutes.Values(d?["Documents"])).ToList();
        if (documents.Count == 0)
        {
            return Result("DataImport has no documents.");
        }

        var errors = documents.Select((d, i) => (Id: d?["Header"]?["ExchangedDocument"]?["Id"]?.GetValue<string>(), No: i + 1))
            .Where(d => string.IsNullOrEmpty(d.Id)).Select(d => $"Document {d.No} has no ExchangedDocument.Id.").ToList();
        if (xmlFile != null)
        {
            try
            {
                new XmlDocument().LoadXml(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(xmlFile)));
            }
            catch (Exception e) when (e is XmlException or FormatException)
            {
                errors.Add($"XmlFile is not XML: {e.Message}");
            }
        }

        return Result(errors.Count == 0 ? null : string.Join(" ", errors));
    }


    private static IResult Result(string? error) => Results.Ok(new { IsSuccess = error == null, ErrorMessage = error, WarningMessage = (string?)null, StatusCode = 200 });
}
