/*
 * Has one method that adds a WebHookActivity record asynchronously.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IWebHookActivityRepository
{
    Task AddAsync(WebHookActivity activity);
}
