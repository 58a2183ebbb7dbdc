using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class ProductRepository(ValdaRiaDbContext db) : IProductRepository
{
    public Task<Product> GetProductByCompanyProfileCode(string companyCode, string companyProfileCode) =>
        db.Products.FirstOrDefaultAsync(p => p.CompanyCode == companyCode && p.CompanyProfileCode == companyProfileCode);

    public Task<Product> GetCompanyProductByKey(string companyCode, string productCode, string templateNo) =>
        db.Products.FirstOrDefaultAsync(p => p.CompanyCode == companyCode && p.ProductCode == productCode && p.TemplateNo == templateNo);

    public IQueryable<Product> GetAll() => db.Products;
}
