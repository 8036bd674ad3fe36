using Veltalix.Model.Core;

namespace Veltalix.Provider.Core
{
    public interface CustomerPreferencesProvider
    {
        /// <summary>
        /// Null when nothing is stored for the customer.
        /// </summary>
        BiometricsPreferences GetBiometricsPreferences(string customerId);

        /// <summary>
        /// Null forgets the customer's preferences.
        /// </summary>
        void SetCustomerPreferences(string customerId, CustomerPreferences customerPreferences);
    }
}
