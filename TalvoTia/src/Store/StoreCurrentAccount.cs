/*
 * Saves the chosen account's id as the customer's current account. It updates the profile's
 * customer preferences, or the defaults when there are none, and dispatches
 * StoreCustomerPreferences. A null or non-Account payload stores a null id, and the context state
 * is not changed here.
 */
using System.Threading.Tasks;
using TalvoTia.Model;
using VuexSharp;

namespace TalvoTia.Store
{
    public class StoreCurrentAccount : Action<TcContextState, TalvoTiaState>
    {
        public StoreCurrentAccount()
        {
        }

        public Task Execute(ActionContext<TcContextState, TalvoTiaState> context, object payload)
        {
            var newCurrentAccount = payload as Account?;

            var preferences = context.RootState.ProfileState.CustomerPreferences ?? TalvoTiaCustomerPreferences.Default;
            preferences = preferences.WithCurrentAccountId(newCurrentAccount?.Id);

            return context.Dispatch("StoreCustomerPreferences", preferences);
        }
    }
}
