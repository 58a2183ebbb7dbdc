/*
 * Bundles the raw import data with the bytes of a PDF file and an XML file.
 */
namespace valdaRia.Core.Domain.ViewModels;

public class SendDataRequestModel
{
    public DataImportModel RawData { get; set; }
    public byte[] PdfFile { get; set; }
    public byte[] XmlFile { get; set; }
}
