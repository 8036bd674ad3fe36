/*
 * Fetches a customer's data and consents by id, each wrapped in a CallResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;

namespace Veltalix.Provider.Core
{
    public interface CustomerDataProvider
    {
        Task<CallResult<CustomerData>> GetCustomerData(string customerId);

        Task<CallResult<IEnumerable<CustomerConsent>>> GetCustomerConsents(string customerId);
    }
}
