/*
 * Has one method that returns all company profiles as view models.
 */
using valdaRia.Core.Domain.ViewModels;

namespace valdaRia.Core.Domain.Interfaces;

public interface ICompanyProfileService
{
    Task<List<CompanyProfileViewModel>> GetAllCompanyProfile();
}
