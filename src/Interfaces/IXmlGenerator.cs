using valdaRia.Core.Xml.Models;

namespace valdaRia.Core.Generator.Interfaces;

public interface IXmlGenerator
{
    /// <summary>
    /// Create xml from eTaxRecord
    /// </summary>
    string CreateXml(List<ETaxRecord> lstRecord, string pathWorkingXML);
    /// <summary>
    /// Keys of the returned map are the keys SchemaValidatesAsync reports errors under.
    /// </summary>
    Dictionary<string, System.Text.StringBuilder> CreateXmlStrings(List<ETaxRecord> lstRecord);
    Dictionary<string, System.Text.StringBuilder> CreateXmlStrings(List<ETaxRecord> lstRecord, bool isAdvancedCert);
    /// <summary>
    /// Validates each xml and returns the errors found, keyed by the xml's key
    /// </summary>
    Task<Dictionary<string, string>> SchemaValidatesAsync(Dictionary<string,System.Text.StringBuilder> xmls);
}
