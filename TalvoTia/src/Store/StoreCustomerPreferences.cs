using System.Threading.Tasks;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using VuexSharp;

namespace TalvoTia.Store
{
    /// <summary>
    /// Makes the payload the current customer's preferences and keeps them on the device. Without a
    /// bound customer, or with a payload of another type, nothing changes.
    /// </summary>
    public class StoreCustomerPreferences : Action<ProfileState, TalvoTiaState>
    {
        private CustomerPreferencesProvider CustomerPreferencesProvider { get; }

        public StoreCustomerPreferences(CustomerPreferencesProvider customerPreferencesProvider)
        {
            CustomerPreferencesProvider = customerPreferencesProvider;
        }

        public Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            if (payload is TalvoTiaCustomerPreferences customerPreferences && context.State.CurrentUtilizer is TalvoTiaCustomer customer)
            {
                context.Commit(nameof(SetCurrentCustomerPreferences), customerPreferences);
                CustomerPreferencesProvider.SetCustomerPreferences(customer.Id, customerPreferences);
            }

            return Task.CompletedTask;
        }
    }
}
