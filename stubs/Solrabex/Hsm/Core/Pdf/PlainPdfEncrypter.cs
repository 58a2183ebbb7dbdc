// Stand-in for the Solrabex HSM library (not served by any registry): the PDF encrypter, which
// only keeps the algorithm and permission it was registered with.
using Solrabex.Hsm.Core.Interfaces;

namespace Solrabex.Hsm.Core.Pdf;

internal sealed class PlainPdfEncrypter : IPdfEncrypter
{
    public PlainPdfEncrypter(EncryptAlgorithm algorithm, PdfPermission permission)
    {
        Algorithm = algorithm;
        Permission = permission;
    }

    public EncryptAlgorithm Algorithm { get; }

    public PdfPermission Permission { get; }
}
