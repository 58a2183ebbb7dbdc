// Stand-in for the Solrabex HSM library (not served by any registry): where a customer's signing certificate sits.
namespace Solrabex.Hsm.Domain.ViewModels;

public class CertificateInfo
{
    public int PartitionNo { get; set; }

    public string CertificateLabel { get; set; } = string.Empty;
}
