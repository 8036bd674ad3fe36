/*
 * Holds the wallet context as one value: the account list and current account, categories, the
 * latest online service filter configuration, the wallet configuration, app preferences and two
 * navigation flags. Mutations such as SetAccount call one With method and return its result.
 * Because the struct is readonly, no field can be changed in place. WithAccounts is the only
 * method that sets two fields at once.
 */
using Bogus.DataSets;
using Veltalix.Forms.Model;
using System.Collections.Generic;
using System.Collections.Immutable;
using TalvoTia.Model;
using TalvoTia.Ux;
using VuexSharp;
using Xamarin.Forms;

namespace TalvoTia.Store
{
    /// <summary>
    /// Immutable snapshot of the wallet context. Every With method returns a copy that changes one
    /// field, so mutations must return the new value.
    /// </summary>
    public readonly struct TcContextState : State
    {
        public ImmutableArray<Category> Categories { get; }

        public ImmutableArray<Account> Accounts { get; }

        /// <summary>
        /// This is a value of its own, not a reference into Accounts, so a new residual amount must
        /// be written into both places, as SetAccount does through WithAccounts.
        /// </summary>
        public Account? CurrentAccount { get; }

        public bool ComesFromSystemSettings { get; }

        /// <summary>
        /// SetComesFromOnlineServiceBrowserUri stores null here when neither home nor transactions
        /// asks for a refresh.
        /// </summary>
        public OnlineServiceNavigationFlag? ComesFromOnlineServiceBrowserUri { get; }

        public TalvoTiaConfiguration? TalvoTiaConfiguration { get; }

        public TalvoTiaAppPreferences? Preferences { get; }

        /// <summary>
        /// This is null until WithOnlineServiceFilterConfiguration is first called; that method
        /// takes a non-nullable value, so it cannot set this back to null.
        /// </summary>
        public OnlineServiceFilterConfiguration? LatestOnlineServiceFilterConfiguration { get; }

        /// <summary>
        /// The sequences are copied to immutable arrays, so a caller changing its source later does
        /// not affect the state. A null sequence throws.
        /// </summary>
        public TcContextState(
            IEnumerable<Category> categories,
            OnlineServiceFilterConfiguration? onlineServiceFilterConfiguration,
            IEnumerable<Account> accounts,
            Account? currentAccount,
            bool comesFromSystemSettings,
            TalvoTiaConfiguration? talvoTiaConfiguration,
            TalvoTiaAppPreferences? preferences,
            OnlineServiceNavigationFlag? comesFromOnlineServiceBrowserUri)
        {
            // The two sequences are the only arguments that are converted; the other six are
            // stored as given.
            Categories = categories.ToImmutableArray();
            LatestOnlineServiceFilterConfiguration = onlineServiceFilterConfiguration;
            Accounts = accounts.ToImmutableArray();
            CurrentAccount = currentAccount;
            ComesFromSystemSettings = comesFromSystemSettings;
            TalvoTiaConfiguration = talvoTiaConfiguration;
            Preferences = preferences;
            ComesFromOnlineServiceBrowserUri = comesFromOnlineServiceBrowserUri;
        }

        public TcContextState WithCategories(IEnumerable<Category> categories)
        {
            // Each With method passes every other field through unchanged. The argument order
            // follows the constructor, where the filter configuration comes second, not the order
            // of the properties, so a swapped argument would move a value into the wrong field.
            return new TcContextState(
                categories,
                this.LatestOnlineServiceFilterConfiguration,
                this.Accounts, 
                this.CurrentAccount,
                this.ComesFromSystemSettings, 
                this.TalvoTiaConfiguration,
                this.Preferences,
                this.ComesFromOnlineServiceBrowserUri);
        }

        public TcContextState WithOnlineServiceFilterConfiguration(OnlineServiceFilterConfiguration onlineServiceFilterConfiguration)
        {
            return new TcContextState(
                this.Categories,
                onlineServiceFilterConfiguration,
                this.Accounts,
                this.CurrentAccount,
                this.ComesFromSystemSettings,
                this.TalvoTiaConfiguration, 
                this.Preferences,
                this.ComesFromOnlineServiceBrowserUri);
        }

        /// <summary>
        /// Sets the list and the current account together so that the two stay consistent.
        /// </summary>
        public TcContextState WithAccounts(IEnumerable<Account> accounts, Account? currentAccount)
        {
            // Callers take the current account from the new list, as SetAccounts and SetAccount
            // do, so its value matches its entry in Accounts.
            return new TcContextState(this.Categories, this.LatestOnlineServiceFilterConfiguration, accounts, currentAccount, this.ComesFromSystemSettings, this.TalvoTiaConfiguration,
                this.Preferences, 
                this.ComesFromOnlineServiceBrowserUri);
        }

        public TcContextState WithComesFromSystemSettings(bool comesFromSystemSettings)
        {
            return new TcContextState(this.Categories, this.LatestOnlineServiceFilterConfiguration, this.Accounts, this.CurrentAccount, comesFromSystemSettings, this.TalvoTiaConfiguration,
                this.Preferences, 
                this.ComesFromOnlineServiceBrowserUri);
        }

        /// <summary>
        /// This takes a non-nullable configuration, so once set it can be replaced but not cleared
        /// through this method.
        /// </summary>
        public TcContextState WithTalvoTiaConfiguration(TalvoTiaConfiguration talvoTiaConfiguration)
        {
            return new TcContextState(this.Categories, this.LatestOnlineServiceFilterConfiguration, this.Accounts, this.CurrentAccount, this.ComesFromSystemSettings, talvoTiaConfiguration,
                this.Preferences, 
                this.ComesFromOnlineServiceBrowserUri);
        }

        /// <summary>
        /// This takes a nullable value, so SetAppPreferences can clear the preferences by passing
        /// null.
        /// </summary>
        public TcContextState WithAppPreferences(TalvoTiaAppPreferences? preferences)
        {
            return new TcContextState(Categories, this.LatestOnlineServiceFilterConfiguration, Accounts, CurrentAccount, ComesFromSystemSettings, TalvoTiaConfiguration, preferences, ComesFromOnlineServiceBrowserUri);
        }

        public TcContextState WithComesFromOnlineServiceBrowserUri(OnlineServiceNavigationFlag? comesFromOnlineServiceBrowserUri)
        {
            return new TcContextState(Categories, this.LatestOnlineServiceFilterConfiguration, Accounts, CurrentAccount, ComesFromSystemSettings, TalvoTiaConfiguration, Preferences, comesFromOnlineServiceBrowserUri);
        }
    }
}
