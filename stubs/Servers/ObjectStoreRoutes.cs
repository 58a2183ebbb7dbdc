// Stand-in for the object store (Cloudflare R2) and its XML look-up (ICloudFlareService, named
// client "CloudFlareClient"): objects PUT under a key are kept in memory; a document's XML is the
// object "{companyCode}/{path}/{eTaxNo}/{documentNo}.xml".
using System.Collections.Concurrent;

public static class ObjectStoreRoutes
{
    private static readonly ConcurrentDictionary<string, byte[]> Objects = new();

    public static WebApplication MapObjectStoreRoutes(this WebApplication app)
    {
        app.MapPut("cloudflare/objects/{**key}", async (string key, HttpRequest request) =>
        {
            using var content = new MemoryStream();
            await request.Body.CopyToAsync(content);
            Objects[key] = content.ToArray();
            return Results.Ok();
        });
        app.MapGet("cloudflare/xml/{companyCode}/{eTaxNo}/{documentNo}", (string companyCode, string eTaxNo, string documentNo) =>
        {
            var key = Objects.Keys.FirstOrDefault(k => k.StartsWith(companyCode + "/") && k.EndsWith($"/{eTaxNo}/{documentNo}.xml"));
            return key == null
                ? Results.NotFound()
                : Results.Ok(new
                {
                    XmlPath = Path.GetDirectoryName(key[(companyCode.Length + 1)..])!.Replace('\\', '/'),
                    XmlFilename = Path.GetFileName(key),
                    XmlContent = Objects[key],
                });
        });
        return app;
    }
}
