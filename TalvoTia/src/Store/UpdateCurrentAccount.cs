/*
 * Refreshes the residual amount of the current account from the wallet provider. It reads the
 * customer and the current account from the root state and asks for that account's update. On
 * success the updated account is saved through StoreCurrentAccount and committed with SetAccount,
 * which also writes the amount into the account list. Any non-success status is ignored and leaves
 * the state unchanged.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;
using Veltalix.Model.Core;
using Veltalix.Provider;
using MR.Gestures;
using Newtonsoft.Json;
using TalvoTia.Provider;
using TalvoTia.Provider.Core;
using VuexSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using TalvoTia.Model;
using TalvoTia.Vue;
using System.Diagnostics.CodeAnalysis;

namespace TalvoTia.Store
{
    public class UpdateCurrentAccount : VuexSharp.Action<TcContextState, TalvoTiaState>
    {
        private WalletProvider WalletProvider { get; }

        public UpdateCurrentAccount(WalletProvider walletProvider)
        {
            WalletProvider = walletProvider;
        }

        public async Task Execute(ActionContext<TcContextState, TalvoTiaState> context, object payload)
        {
            // Requires the current user to be a Customer and an account to be selected, for
            // example after LoadAccounts has run.
            var customer = context.RootState.ProfileState.CurrentUtilizer as Customer;

            var account = context.RootState.TcContextState.CurrentAccount;

            var response = await WalletProvider.GetAccountUpdate(customer.Id, account.Value.Id);

            if (response.CallStatus == CallStatus.Success)
            {
                var accountUpdate = response.Data;

                // Only the residual amount changes; all other fields keep the current account's
                // values.
                var currentAccount = account.Value.WithResidualAmount(accountUpdate.ResidualAmount);

                await context.Dispatch("StoreCurrentAccount", currentAccount);

                context.Commit("SetAccount", currentAccount);
            }
        }
    }
}
