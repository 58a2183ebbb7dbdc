/*
 * XML resolver that rewrites requested Schematron (.sch) references to .xsl and upgrades one
 * specific host from http to https. It also keeps each fetched entity's bytes in an in-memory
 * dictionary. A later request for the same resource gets a new stream over the cached bytes
 * without another fetch. The cache lives as long as the resolver instance and is never cleared.
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System;
using System.Collections.Generic;

namespace valdaRia.Core.Generator.Xml;

public class CustomXmlUrlResolver : XmlUrlResolver
{
    private const string SchematronExt = ".sch";
    private const string XsltExt = ".xsl";
    private readonly Dictionary<string, byte[]> cache = new();

    public override Uri ResolveUri(Uri? baseUri, string? relativeUri)
    {
        if (System.IO.Path.GetExtension(relativeUri)!.Equals(SchematronExt, StringComparison.OrdinalIgnoreCase))
        {
            // Only the extension is rewritten, not a ".sch" elsewhere in the string.
            relativeUri = relativeUri[..^SchematronExt.Length] + XsltExt;
        }

        var uri = base.ResolveUri(baseUri, relativeUri)!;

        // Only plain-http requests to this one host are upgraded; all other URIs pass through
        // unchanged.
        if (uri.Host == "juno.tks.co.th" && uri.Scheme == "http")
        {
            // Port -1 makes UriBuilder use the scheme's default port, so port 80 copied from the
            // http URI is not carried over to https.
            var builder = new UriBuilder(uri)
            {
                Scheme = "https",
                Port = -1,
            };

            uri = builder.Uri;
        }

        return uri;
    }

    public override object? GetEntity(Uri absoluteUri, string? role, Type? ofObjectToReturn)
    {
        ArgumentNullException.ThrowIfNull(absoluteUri);

        // The key leaves out scheme and port and is lowercased. The http and https forms of one
        // host and path share an entry, and so do paths that differ only in case.
        var cacheKey = CreateCacheKey(absoluteUri);

        if (cache.TryGetValue(cacheKey, out var content))
        {
            // A new MemoryStream on each call lets every caller read from position zero and
            // dispose its stream independently.
            return new MemoryStream(content);  
        }

        using var entity = base.GetEntity(absoluteUri, role, ofObjectToReturn) as Stream;

        using var ms = new MemoryStream();
        entity.CopyTo(ms);

        cache[cacheKey] = ms.ToArray();

        // The returned stream is built from its own array because ms is disposed when the method
        // returns.
        return new MemoryStream(ms.ToArray());
    }

    public override async Task<object?> GetEntityAsync(Uri absoluteUri, string? role, Type? ofObjectToReturn)
    {
        ArgumentNullException.ThrowIfNull(absoluteUri);

        var cacheKey = CreateCacheKey(absoluteUri);

        if (cache.TryGetValue(cacheKey, out var content))
            return new MemoryStream(content);

        // Same flow as GetEntity, with the fetch and copy awaited.
        await using var entity = await base.GetEntityAsync(absoluteUri, role, ofObjectToReturn) as Stream;

        await using var ms = new MemoryStream();
        await entity.CopyToAsync(ms);

        cache[cacheKey] = ms.ToArray();

        return new MemoryStream(ms.ToArray());
    }

    private static string CreateCacheKey(Uri uri) => (uri.Host + uri.AbsolutePath + uri.Query).ToLowerInvariant();
}
