/*
 * Fetches a Customer by tax id and company code, adds one, or updates an existing one.
 */
using valdaRia.Domain.Core.Models;

namespace valdaRia.Core.Domain.Interfaces;

public interface ICustomerRepository
{
    Task<Customer> GetByKey(string taxId, string companyCode);
    Task UpdateCustomerByTaxId(Customer customer, Customer existing);
    Task AddCustomer(Customer customer);
}
