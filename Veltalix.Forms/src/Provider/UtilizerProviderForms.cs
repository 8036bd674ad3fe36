/*
 * Persists customers, a PIN for each customer and one shared credentials record in
 * Xamarin.Essentials Preferences, each as a string under its own key. Customer and PIN keys
 * include the customer id, so several customers can be stored side by side, while the credentials
 * key is fixed and holds only the record set last. Clearing writes null to the key, which then
 * reads back as null.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Veltalix.Model;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using Xamarin.Essentials;

namespace Veltalix.Forms.Provider
{
    /// <summary>
    /// Keeps the customer (as the app's type T), their PIN and the credentials of the last
    /// customer in the device preferences, as JSON.
    /// </summary>
    public class UtilizerProviderForms<T> : UtilizerProvider where T : Utilizer
    {
        private const string CredentialsKey = "CustomerCredentials";

        private static string CustomerKey(string customerId) => $"Customer|{customerId}";

        private static string PinKey(string customerId) => $"CustomerPin|{customerId}";

        public Utilizer GetCustomer(string customerId)
        {
            var json = Preferences.Get(CustomerKey(customerId), null);

            // Read back as T so the app's subtype is rebuilt, then returned as Utilizer.
            return json == null ? null : (Utilizer)JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// The key comes from customer.Id, so a customer with a different Id is written under a new
        /// key rather than replacing the old one.
        /// </summary>
        public void SetCustomer(Utilizer customer) => Preferences.Set(CustomerKey(customer.Id), JsonConvert.SerializeObject(customer));

        public void ClearCustomer(string customerId) => Preferences.Set(CustomerKey(customerId), null);

        public Task<string> GetCustomerPin(string customerId) => Task.FromResult(Preferences.Get(PinKey(customerId), null));

        public Task SetCustomerPin(string customerId, string pin)
        {
            Preferences.Set(PinKey(customerId), pin);
            return Task.CompletedTask;
        }

        public void ClearCustomerPin(string customerId) => Preferences.Set(PinKey(customerId), null);

        public Task<CustomerCredentials?> GetCustomerCredentials()
        {
            var json = Preferences.Get(CredentialsKey, null);

            return Task.FromResult(json == null ? (CustomerCredentials?)null : JsonConvert.DeserializeObject<CustomerCredentials>(json));
        }

        public Task SetCustomerCredentials(CustomerCredentials customerCredentials)
        {
            Preferences.Set(CredentialsKey, JsonConvert.SerializeObject(customerCredentials));
            return Task.CompletedTask;
        }

        public Task ClearCustomerCredentials()
        {
            Preferences.Set(CredentialsKey, null);
            return Task.CompletedTask;
        }
    }
}
