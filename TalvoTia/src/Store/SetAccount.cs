/*
 * Mutation that selects an account from the existing list by id. The matched entry takes the
 * payload's residual amount, replaces the old entry in the list and becomes current. A null
 * payload, or an id not in the list, returns the state unchanged.
 */
using System.Linq;
using Bogus.DataSets;
using Veltalix.Forms.Service.Core;
using MR.Gestures;
using TalvoTia.Provider.Core;
using VuexSharp;
using Xamarin.Forms;
using TalvoTia.Model;
using System;

namespace TalvoTia.Store
{
    public class SetAccount : Mutation<TcContextState, Account?>
    {
        public TcContextState Apply(TcContextState state, Account? account)
        {
            Account? currentAccount = null;

            if (account.HasValue)
            {
                currentAccount = state.Accounts.Where(a => a.Id == account.Value.Id).Cast<Account?>().FirstOrDefault();

                if (currentAccount != null)
                {
                    // Only the residual amount comes from the payload; every other field keeps the
                    // list entry's value.
                    var newCurrentAccount = currentAccount.Value.WithResidualAmount(account.Value.ResidualAmount);
                    var newAccounts = state.Accounts.Replace(currentAccount.Value, newCurrentAccount);

                    state = state.WithAccounts(newAccounts, newCurrentAccount);
                }
            }

            return state;
        }
    }
}
