/*
 * A customer record with a display name, type, two address lines, city, postal code, email, phone
 * and tax registration number, all as strings.
 */
namespace valdaRia.Core.Domain.Models;

public class D365Customer
{
    public string DisplayName { get; set; }
    public string Type { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string City { get; set; }
    public string PostalCode { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string TaxRegistrationNumber { get; set; }
}
