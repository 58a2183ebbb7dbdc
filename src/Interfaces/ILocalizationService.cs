/*
 * Declares an asynchronous load of localized phrases and a synchronous accessor that returns them
 * as a PhrasePdfMake.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using valdaRia.Domain.Core;
using valdaRia.Core.Domain.Models;

namespace valdaRia.Core.Generator.Interfaces
{
    public interface ILocalizationService
    {
        Task LoadLocalization();
        PhrasePdfMake GetLocalization();

    }
}
