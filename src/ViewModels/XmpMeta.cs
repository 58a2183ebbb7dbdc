/*
 * Plain holder for XMP metadata about an embedded XML file: namespace, document and file names,
 * type, code and version. It has no logic; callers fill every property.
 */
namespace valdaRia.Core.Generator.ViewModels;

    public class XmpMeta
    {
        public string NamespaceUri { get; set; }
        public string DocumentFileName { get; set; }
        public string NameOfXmlfile { get; set; }   // ชื่อของไฟล์ xml ที่เราได้แปะแท็ก<ram:TaxInvoiceDocument>XXX</ram:TaxInvoiceDocument> แล้ว
        public string DocumentType { get; set; }
        public string Code { get; set; }
        public string TypeOftheDocument { get; set; }
        public string Version { get; set; }
        public string NameXmlfileWithExtension { get; set; }  // ชื่อของไฟล์ xml

    }
