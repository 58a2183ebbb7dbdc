using Microsoft.EntityFrameworkCore;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;

namespace valdaRia.Infrastructure.Core.Repositories;

public class CustomerRepository(ValdaRiaDbContext context) : ICustomerRepository
{
    public Task<Customer> GetByKey(string taxId, string companyCode) =>
        context.Customers.FirstOrDefaultAsync(c => c.TaxId == taxId && c.CompanyCode == companyCode);

    /// <summary>Copies the incoming customer's details onto the stored row; the key stays.</summary>
    public async Task UpdateCustomerByTaxId(Customer customer, Customer existing)
    {
        existing.TaxIdSchemeId = customer.TaxIdSchemeId;
        existing.CustomerName = customer.CustomerName;
        existing.EmailAddress = customer.EmailAddress;
        existing.Address1 = customer.Address1;
        existing.SubDistrictCode = customer.SubDistrictCode;
        existing.DistrictCode = customer.DistrictCode;
        existing.ProvinceCode = customer.ProvinceCode;
        existing.PostCode = customer.PostCode;
        existing.CountryCode = customer.CountryCode;
        await context.SaveChangesAsync();
    }

    public async Task AddCustomer(Customer customer)
    {
        context.Customers.Add(customer);
        await context.SaveChangesAsync();
    }
}
