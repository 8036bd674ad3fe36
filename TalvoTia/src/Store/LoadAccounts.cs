/*
 * Loads the signed-in customer's accounts into the context state and picks the current account.
 * The profile's current user must be a Customer and the app configuration must be present. The
 * wallet provider is then asked for accounts, with today minus the configured grace period passed
 * as a date limit. An expired-token status, any other non-success status and an empty list each
 * raise their own exception. The list is committed before any SetAccount commit, because
 * SetAccount only selects an account whose id is already in the list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;
using Veltalix.Model.Core;
using Veltalix.Provider;
using Veltalix.Provider.Core;
using MR.Gestures;
using Newtonsoft.Json;
using VuexSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using TalvoTia.Model;
using TalvoTia.Ux;
using TalvoTia.Provider;
using TalvoTia.Provider.Core;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace TalvoTia.Store
{
    public class LoadAccounts : VuexSharp.Action<TcContextState, TalvoTiaState>
    {
        private WalletProvider WalletProvider { get; }
        private ConfigurationProvider ConfigurationProvider { get; }

        public LoadAccounts(WalletProvider walletProvider, ConfigurationProvider configurationProvider)
        {
            WalletProvider = walletProvider;
            ConfigurationProvider = configurationProvider;
        }

        public async Task Execute(ActionContext<TcContextState, TalvoTiaState> context, object payload)
        {
            var customer = context.RootState.ProfileState.CurrentUtilizer as Customer;

            if (customer == null)
            {
                throw new UnableToLoadDataException();
            }
            
            var appConfigurationAndUserPreferences = (await ConfigurationProvider.GetAppConfiguration()) as TalvoTiaConfiguration?;

            if (appConfigurationAndUserPreferences is null)
            {
                throw new UnableToLoadDataException();
            }

            var expiredAccountsGracePeriodDays = appConfigurationAndUserPreferences.Value.ExpiredAccountsGracePeriodDays;

            // Example: with 30 grace days the limit is 30 days before today's midnight, because
            // DateTime.Today has no time part.
            var exclusionLimit = DateTime.Today.AddDays(-expiredAccountsGracePeriodDays);
            
            CallResult<IEnumerable<Account>> response = await WalletProvider.GetAccounts(customer.Id, exclusionLimit);

            // Checked before the generic success test so an expired token gets its own exception
            // rather than UnableToLoadDataException.
            if (response.CallStatus.IsTokenExpiredStatus())
            {
                throw new TokenExpiredException();
            }

            if (response.CallStatus != CallStatus.Success)
            {
                throw new UnableToLoadDataException();
            }

            var accounts = response.Data;

            // An empty list throws before the commit below, so the previous account list stays in
            // the state.
            if (!accounts.Any())
            {
                throw new NoWalletException();
            }

            context.Commit("SetAccounts", accounts);

            if (context.RootState.ProfileState.CustomerPreferences.HasValue)
            {
                var preferences = context.RootState.ProfileState.CustomerPreferences.Value;

                if (!string.IsNullOrEmpty(preferences.CurrentAccountId))
                {
                    // If the saved id matches no loaded account this is null, and SetAccount then
                    // returns the state unchanged.
                    var currentAccount = accounts.Where(a => a.Id == preferences.CurrentAccountId).Cast<Account?>().FirstOrDefault();

                    context.Commit("SetAccount", currentAccount);
                }
            }

            // Fallback when nothing is selected: the first account, which exists since the list is
            // non-empty, is saved through StoreCurrentAccount and then selected.
            if (!context.State.CurrentAccount.HasValue)
            {
                var currentAccount = accounts.Cast<Account?>().FirstOrDefault();

                await context.Dispatch("StoreCurrentAccount", currentAccount);

                context.Commit("SetAccount", currentAccount);
            }
        }
    }
}
