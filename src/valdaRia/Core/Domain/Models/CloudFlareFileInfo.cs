/*
 * Holds one XML file's name, its path and its raw byte content.
 */
namespace valdaRia.Core.Domain.Models;

public class CloudFlareFileInfo
{
    public string XmlFilename { get; set; }
    public string XmlPath { get; set; }
    public byte[] XmlContent { get; set; }
}
