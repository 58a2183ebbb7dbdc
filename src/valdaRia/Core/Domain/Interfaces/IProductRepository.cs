/*
 * Finds a Product by company and profile code, or by company, product code and template number, or
 * queries all products.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface IProductRepository
{
    Task<Product> GetProductByCompanyProfileCode(string companyCode, string companyProfileCode);
    Task<Product> GetCompanyProductByKey(string companyCode, string productCode, string templateNo);
    IQueryable<Product> GetAll();
}
