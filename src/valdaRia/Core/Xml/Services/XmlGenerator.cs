// Stand-in for the outside valdaRia.Core.Xml generator: it writes one XML document per record by
// serialising the record's public members; it does not build the ETDA e-Tax layout and does not sign.
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using valdaRia.Core.Xml.Models;

namespace valdaRia.Core.Xml.Services;

public class XmlGenerator
{
    private static readonly XmlSerializer Serializer = new(typeof(ETaxRecord));

    /// <summary>
    /// Writes each document to {pathWorkingXml}/{key}.xml and returns the folder.
    /// </summary>
    public string CreateXml(List<ETaxRecord> records, string pathWorkingXml, string keyPrefix)
    {
        Directory.CreateDirectory(pathWorkingXml);
        foreach (var (key, xml) in CreateXmlStrings(records, keyPrefix))
        {
            File.WriteAllText(Path.Combine(pathWorkingXml, key + ".xml"), xml.ToString());
        }
        return pathWorkingXml;
    }

    public Dictionary<string, StringBuilder> CreateXmlStrings(List<ETaxRecord> records, string keyPrefix)
        => CreateXmlStrings(records, false, keyPrefix);

    /// <summary>
    /// Keys are the prefix followed by the 1-based record number; isAdvancedCert only concerns
    /// signing, which this stand-in does not do.
    /// </summary>
    public Dictionary<string, StringBuilder> CreateXmlStrings(List<ETaxRecord> records, bool isAdvancedCert, string keyPrefix)
    {
        var xmls = new Dictionary<string, StringBuilder>();
        for (var i = 0; i < records.Count; i++)
        {
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { Indent = true }))
            {
                Serializer.Serialize(writer, records[i]);
            }
            xmls.Add($"{keyPrefix}{i + 1}", xml);
        }
        return xmls;
    }
}
