// Stand-in for SecureBlackbox (a commercial library not served by any registry): the PDF core unit
// and its error type.
namespace SecureBlackbox.PDF;

public static class SBPDFCore
{
    public class EElPDFError : Exception
    {
        public EElPDFError(string message)
            : base(message)
        {
        }
    }
}
