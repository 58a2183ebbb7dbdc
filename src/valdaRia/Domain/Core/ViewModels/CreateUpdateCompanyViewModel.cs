/*
 * Declares the company create and update view model; it has no members.
 */
namespace valdaRia.Domain.Core.ViewModels;

public class CreateUpdateCompanyViewModel
{
}
