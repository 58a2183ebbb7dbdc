/*
 * Gets a profile's logo as a Base64 string; the result type allows null.
 */
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Domain.Interfaces;

public interface ILogoService
{
    Task<string?> GetLogoBase64ByCompanyProfile(CompanyProfileViewModel profile);
}
