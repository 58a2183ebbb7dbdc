// Stand-in for the Solrabex HSM library (not served by any registry): permissions left to a reader of an encrypted PDF.
namespace Solrabex.Hsm.Core.Pdf;

public enum PdfPermission
{
    Printing,
}
