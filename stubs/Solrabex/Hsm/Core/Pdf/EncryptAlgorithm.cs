// Stand-in for the Solrabex HSM library (not served by any registry): PDF encryption algorithms.
namespace Solrabex.Hsm.Core.Pdf;

public enum EncryptAlgorithm
{
    AesRc4_128,
}
