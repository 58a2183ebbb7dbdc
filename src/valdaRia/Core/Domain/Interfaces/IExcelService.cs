/*
 * Declares creating a task from an uploaded file for a company code, returning a
 * ValidationPaidResult.
 */
using valdaRia.Core.Generator.ViewModels;
using Microsoft.AspNetCore.Http;

namespace valdaRia.Core.Domain.Interfaces;

public interface IExcelService
{
   Task<ValidationPaidResult> CreateTaskAsync(IFormFile file, string companyCode, CancellationToken cancellationToken);
}
