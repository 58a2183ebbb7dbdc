/*
 * Adapts the concrete XML generator to IXmlGenerator and adds batch schema validation through an
 * injected validation service. The generation methods forward to a generator instance the wrapper
 * creates itself, always passing an empty string as the last argument.
 */
using valdaRia.Core.Generator.Interfaces;
using valdaRia.Core.Xml.Models;
using valdaRia.Core.Xml.Services;
using System.Text;

namespace valdaRia.Core.Generator.Services;

public class XmlGeneratorWrapper : IXmlGenerator
{
    private readonly XmlGenerator xmlGenerator;
    private readonly IXmlSchemaValidationService xmlSchemaValidationService;
    public XmlGeneratorWrapper(IXmlSchemaValidationService xmlSchemaValidationService)
    {
        xmlGenerator = new();
        this.xmlSchemaValidationService = xmlSchemaValidationService;

    }
    public string CreateXml(List<ETaxRecord> lstRecord, string pathWorkingXML)
    {
        return xmlGenerator.CreateXml(lstRecord, pathWorkingXML, "");
    }

    public Dictionary<string, System.Text.StringBuilder> CreateXmlStrings(List<ETaxRecord> lstRecord)
    {
        return xmlGenerator.CreateXmlStrings(lstRecord, "");
    }

    public Dictionary<string, StringBuilder> CreateXmlStrings(List<ETaxRecord> lstRecord, bool isAdvancedCert)
    {
        return xmlGenerator.CreateXmlStrings(lstRecord, isAdvancedCert, "");
    }

    public async Task<Dictionary<string, string>> SchemaValidatesAsync(Dictionary<string, StringBuilder> xmls)
    {
        var results = new Dictionary<string, string>();
        // Documents are validated one at a time, each awaited before the next. A null or empty
        // result means no errors, so only documents with messages get an entry, and a fully valid
        // batch yields an empty dictionary.
        foreach (var xml in xmls)
        {
            var error = await xmlSchemaValidationService.ValidateAsync(xml.Value.ToString());
            if (!string.IsNullOrEmpty(error))
            {
                results.Add(xml.Key, error);
            }
        }
        return results;
    }
}
