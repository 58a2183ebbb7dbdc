// Stand-in for the Solrabex HSM library (not served by any registry): certificate look-up on the HSM.
using Solrabex.Hsm.Domain.ViewModels;

namespace Solrabex.Hsm.Core.Interfaces;

public interface IHsmService
{
    Task<CertificateInfo> FindCertificateInfoByCustomerCode(string customerCode);
}
