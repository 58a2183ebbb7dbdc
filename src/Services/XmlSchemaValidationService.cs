/*
 * Validates an XML string by collecting schema validation events while the document is read, then
 * running the stylesheet named in its xml-model processing instruction and harvesting SVRL text
 * messages from the output. Both kinds of message share one list that is joined with CRLF.
 * PreloadSchemasAsync separately reads a list of schema paths from the configured location and
 * loads each one through the same resolver.
 */
using valdaRia.Core.Domain;
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Generator.Xml;
using Microsoft.Extensions.Configuration;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Xsl;

namespace valdaRia.Core.Generator.Services;

public class XmlSchemaValidationService : IXmlSchemaValidationService
{
    private readonly CustomXmlUrlResolver xmlUrlResolver;
    // The schema host is a setting (XmlSchemaValidation:KnownSchemasUri); the outside host is the fallback.
    private readonly Uri KnownSchemasUri;
    /// <summary>
    /// document() is allowed so stylesheets can pull in other files through the resolver, while
    /// embedded script blocks are refused.
    /// </summary>
    private readonly XsltSettings xsltSettings = new()
    {
        EnableDocumentFunction = true,
        EnableScript = false
    };

    public XmlSchemaValidationService(IConfiguration configuration)
    {
        this.xmlUrlResolver = new();
        KnownSchemasUri = new(configuration["XmlSchemaValidation:KnownSchemasUri"] ?? "https://schema-host.example/ETAX/XMLSchema/ETDA/data/standard/known.txt");
    }


    public async Task<string?> ValidateAsync(string xmlString)
    {
        var results = new List<string>();

        var readerSettings = new XmlReaderSettings
        {
            XmlResolver = xmlUrlResolver,
            ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema | XmlSchemaValidationFlags.ProcessSchemaLocation | XmlSchemaValidationFlags.ProcessIdentityConstraints | XmlSchemaValidationFlags.AllowXmlAttributes,
            ValidationType = ValidationType.Schema,
            DtdProcessing = DtdProcessing.Ignore,
            Async = true
        };

        // Set the schema resolver and event handler
        readerSettings.Schemas.XmlResolver = xmlUrlResolver;
        // Schema messages are only collected here, not thrown, so reading goes on and they are
        // returned alongside the stylesheet's messages.
        readerSettings.ValidationEventHandler += (sender, e) =>
        {
            results.Add(e.Message);
        };

        // Create the XmlReader for the input XML string
        using var reader = new StringReader(xmlString);
        using var xmlReader = XmlReader.Create(reader, readerSettings);

        // Extract the XSLT URL from the XML string
        var xsltURL = await ExtractProcessingInstruction(xmlReader);
        // Without an href the method returns null before any transform runs, and the wrapper
        // records nothing for this document.
        if (xsltURL == null) return null;

        // Load the XSLT using the custom resolver
        var xslt = new XslCompiledTransform();
        xslt.Load(xsltURL, xsltSettings, xmlUrlResolver);

        // Apply the XSLT transformation
        using var xsltResult = new MemoryStream();
        using var xsltResultWriter = XmlWriter.Create(xsltResult);
        xslt.Transform(xmlReader, null, xsltResultWriter);
        // Stylesheet messages are appended after the schema messages. If both are empty, the join
        // gives an empty string, which the wrapper treats as valid.
        await ExtractResult(xsltResult, results);

        // Return all errors found
        return string.Join("\r\n", results);
    }

    private static async Task<List<string>> ExtractResult(MemoryStream result, List<string>? results)
    {
        // Writing left the stream positioned at its end, so it is rewound before reading.
        result.Position = 0;
        results ??= [];
        using var reader = XmlReader.Create(result, new XmlReaderSettings { Async = true });
        while (await reader.ReadAsync())
        {
            if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "text" && reader.NamespaceURI.EndsWith(@"//purl.oclc.org/dsdl/svrl"))
            {
                var content = await reader.ReadElementContentAsStringAsync();
                // Every match of the shared whitespace pattern is stripped from the message.
                results.Add(Constants.GetWhitespacePattern().Replace(content, string.Empty));
            }
        }
        return results;
    }

    private static async Task<string?> ExtractProcessingInstruction(XmlReader reader)
    {
        // Malformed input that raises XmlException during this search yields null instead of an
        // exception.
        try
        {
            // Find the processing instruction: <?xml-model href="..."?>, after the XML declaration if there is one
            while (await reader.ReadAsync() && reader.NodeType is XmlNodeType.XmlDeclaration or XmlNodeType.Whitespace) { }
            // Only the first node after the declaration and whitespace is checked. For
            // href="a.xsl" type="x", the start index lands just past the first quote and the end
            // index on the next quote, giving a.xsl.
            if (reader.NodeType == XmlNodeType.ProcessingInstruction && reader.Name == "xml-model")
            {
                var pi = reader.Value;
                const string hrefPrefix = "href=\"";
                var startIndex = pi.IndexOf(hrefPrefix, StringComparison.OrdinalIgnoreCase);
                if (startIndex < 0)
                    return null;
                startIndex += hrefPrefix.Length;
                var endIndex = pi.IndexOf('"', startIndex);
                if (endIndex < 0)
                    return null;
                return pi[startIndex..endIndex];
            }
        }
        catch (XmlException)
        {
        }
        return null;
    }

    public async Task PreloadSchemasAsync()
    {
        using var stream = await xmlUrlResolver.GetEntityAsync(KnownSchemasUri, null, typeof(Stream)) as Stream;
        var schemaSet = new XmlSchemaSet
        {
            XmlResolver = xmlUrlResolver
        };
        var readerSettings = new XmlReaderSettings
        {
            Async = true,
            XmlResolver = xmlUrlResolver,
            DtdProcessing = DtdProcessing.Parse,
            ValidationFlags = XmlSchemaValidationFlags.ProcessInlineSchema | XmlSchemaValidationFlags.ProcessSchemaLocation
        };
        using var reader = new StreamReader(stream!);
        while(!reader.EndOfStream)
        {
            var line = await reader.ReadLineAsync();
            // Each line is resolved against the list file's own address, so sub/a.xsd lands in a
            // folder beside it.
            var schemaUri = new Uri(KnownSchemasUri, line!);
            using var schemaReader = XmlReader.Create(schemaUri.AbsoluteUri, readerSettings);
            schemaSet.Add(XmlSchema.Read(schemaReader, null));
        }
        // Every schema is removed again, so the set holds nothing once the method ends.
        var schemas = schemaSet.Schemas().Cast<XmlSchema>().ToList();
        foreach (var schema in schemas)
        {
            schemaSet.Remove(schema);
        }
        schemas.Clear();
    }
}
