using System.Threading.Tasks;
using Veltalix.Model;
using Veltalix.Model.Core;

namespace Veltalix.Provider.Core
{
    /// <summary>
    /// Keeps the signed-in customer, their PIN and their credentials on the device.
    /// </summary>
    public interface UtilizerProvider
    {
        /// <summary>
        /// Null when no customer is kept under that id.
        /// </summary>
        Utilizer GetCustomer(string customerId);

        void SetCustomer(Utilizer customer);

        void ClearCustomer(string customerId);

        Task<string> GetCustomerPin(string customerId);

        Task SetCustomerPin(string customerId, string pin);

        void ClearCustomerPin(string customerId);

        /// <summary>
        /// Null when no customer has signed in on this device.
        /// </summary>
        Task<CustomerCredentials?> GetCustomerCredentials();

        Task SetCustomerCredentials(CustomerCredentials customerCredentials);

        Task ClearCustomerCredentials();
    }
}
