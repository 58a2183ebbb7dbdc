/*
 * Declares one asynchronous text operation that inserts zero-width spaces. Its minimum character
 * count and timeout are both optional and nullable.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using valdaRia.Domain.Core;
using valdaRia.Core.Domain.Models;


namespace valdaRia.Core.Generator.Interfaces
{
    public interface IReportPdfService
    {
       Task<string> AddZeroWidthSpaceAsync(string input, int? minimumChar = null, TimeSpan? timeout = null);

    }
}
