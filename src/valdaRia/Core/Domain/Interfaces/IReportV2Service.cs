/*
 * Has one asynchronous method that takes a company code and an eTax number.
 */
namespace valdaRia.Core.Domain.Interfaces;

public interface IReportV2Service
{
    Task UpdateReportDateDocumentByETaxNo(string companyCode, string eTaxNo);
}
