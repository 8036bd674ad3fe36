using System.Collections.Generic;
using System.Linq;
using Bogus.DataSets;
using Veltalix.Forms.Service.Core;
using MR.Gestures;
using TalvoTia.Provider.Core;
using VuexSharp;
using Xamarin.Forms;
using TalvoTia.Model;
using TalvoTia.Vue;

namespace TalvoTia.Store
{
    /// <summary>
    /// Replaces the account list and keeps the current account only when its id is in the new
    /// list.
    /// </summary>
    public class SetAccounts : Mutation<TcContextState, IEnumerable<Account>>
    {
        public TcContextState Apply(TcContextState state, IEnumerable<Account> accounts)
        {
            Account? currentAccount = null;

            if (state.CurrentAccount.HasValue)
            {
                // The lookup runs on the new list, so the kept value is the new entry.
                // If the id is not found, the current account becomes null.
                currentAccount = accounts.Where(a => a.Id == state.CurrentAccount.Value.Id).Cast<Account?>().FirstOrDefault();
            }

            state = state.WithAccounts(accounts, currentAccount);

            return state;
        }
    }
}
