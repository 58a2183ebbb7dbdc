// Stand-in for the ETDA schema host (XmlSchemaValidation:KnownSchemasUri, xsi:schemaLocation and
// <?xml-model href?>): serves the files under schemas/ (known.txt lists the schemas to preload).
public static class SchemaHostRoutes
{
    public static WebApplication MapSchemaHostRoutes(this WebApplication app)
    {
        app.MapGet("schemas/{name}", (string name) =>
        {
            var path = Path.Combine(AppContext.BaseDirectory, "schemas", Path.GetFileName(name));
            return File.Exists(path) ? Results.File(path, name.EndsWith(".txt") ? "text/plain" : "application/xml") : Results.NotFound();
        });
        return app;
    }
}
