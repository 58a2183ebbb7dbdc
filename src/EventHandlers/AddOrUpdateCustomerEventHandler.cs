/*
 * Handles customer add-or-update events by upserting the customer keyed on tax ID and company
 * code. Events whose customer is null or fails Validate are dropped without any error. Otherwise
 * the handler looks up an existing record and updates it if found, or inserts the customer if not.
 * Any exception from the repository is sent to Exceptionless and not rethrown, so the handler
 * still completes normally.
 */
using Exceptionless;
using valdaRia.Core.Domain.Events;
using valdaRia.Core.Domain.Interfaces;
using valdaRia.Domain.Core.Models;
using EventBus.Abstractions;
using System.Threading.Tasks;

namespace valdaRia.Core.Generator.EventHandlers
{
    public class AddOrUpdateCustomerEventHandler : IIntegrationEventHandler<AddOrUpdateCustomerEvent>
    {
        private readonly ICustomerRepository customerRepository;
        public AddOrUpdateCustomerEventHandler(ICustomerRepository customerRepository)
        {
            this.customerRepository = customerRepository;
        }

        public async Task Handle(AddOrUpdateCustomerEvent @event)
        {
            // The null test must come first, because Validate reads customer fields without
            // checking for null.
            if (@event.Customer == null || !Validate(@event.Customer)) return;

            try
            {
                // Validate has already made sure TaxId and CompanyCode are non-blank, so the
                // lookup key is always filled in.
                var existing = await customerRepository.GetByKey(@event.Customer.TaxId, @event.Customer.CompanyCode);

                if (existing != null)
                {
                    // Update
                    await customerRepository.UpdateCustomerByTaxId(@event.Customer, existing);
                }
                else
                {
                    // Insert
                    await customerRepository.AddCustomer(@event.Customer);
                }
            }
            catch (System.Exception exception)
            {
                // The exception is only reported. Nothing is rethrown, so a failed upsert is not
                // retried by this handler.
                exception.ToExceptionless().Submit();
            }
        }

        /// <summary>
        /// Returns false when any listed field is null, empty or whitespace only. For example, a
        /// customer whose PostCode is a single space is rejected.
        /// </summary>
        public bool Validate(Customer customer)
        {
            if (string.IsNullOrWhiteSpace(customer.TaxId) || string.IsNullOrWhiteSpace(customer.CompanyCode) ||
                string.IsNullOrWhiteSpace(customer.CustomerName) || string.IsNullOrWhiteSpace(customer.TaxId) ||
                string.IsNullOrWhiteSpace(customer.TaxIdSchemeId) || string.IsNullOrWhiteSpace(customer.EmailAddress) ||
                string.IsNullOrWhiteSpace(customer.Address1) || string.IsNullOrWhiteSpace(customer.CountryCode) ||
                string.IsNullOrWhiteSpace(customer.ProvinceCode) || string.IsNullOrWhiteSpace(customer.DistrictCode) ||
                string.IsNullOrWhiteSpace(customer.SubDistrictCode) || string.IsNullOrWhiteSpace(customer.PostCode))
                return false;

            return true;
        }
    }
}
