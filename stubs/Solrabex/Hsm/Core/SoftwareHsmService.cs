// Stand-in for the Solrabex HSM library (not served by any registry): every customer signs with the
// one key of the software stand-in, found in the partition and under the label of HsmSettings.
using Solrabex.Hsm.Core.Interfaces;
using Solrabex.Hsm.Domain.ViewModels;

namespace Solrabex.Hsm.Core;

internal sealed class SoftwareHsmService : IHsmService
{
    private readonly SoftwareKeyStore keyStore;

    public SoftwareHsmService(SoftwareKeyStore keyStore)
    {
        this.keyStore = keyStore;
    }

    public Task<CertificateInfo> FindCertificateInfoByCustomerCode(string customerCode)
    {
        if (string.IsNullOrWhiteSpace(customerCode))
        {
            throw new ArgumentException("A customer code is required.", nameof(customerCode));
        }

        return Task.FromResult(new CertificateInfo
        {
            PartitionNo = keyStore.Settings.PartitionNo,
            CertificateLabel = keyStore.Settings.CertificateLabel,
        });
    }
}
