// Stand-in for the Solrabex HSM library (not served by any registry): PDF encryption (no member is called by the code).
namespace Solrabex.Hsm.Core.Interfaces;

public interface IPdfEncrypter
{
}
