/*
 * Holds the profile in a readonly struct whose five properties are set only in the constructor.
 * Each With method copies four of them and replaces one. default(ProfileState) has null
 * credentials, preferences, utilizer and status, and a default consents array.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Veltalix.Forms.Model;
using Veltalix.Model;
using Veltalix.Model.Core;
using TalvoTia.Model;
using VuexSharp;

namespace TalvoTia.Store
{
    /// <summary>
    /// Immutable snapshot of the signed-in profile. Every With method returns a copy that changes
    /// one field, so mutations must return the new value.
    /// </summary>
    public readonly struct ProfileState : State
    {
        /// <summary>
        /// A nullable struct: null means no credentials are bound.
        /// </summary>
        public CustomerCredentials? CurrentCustomerCredentials { get; }

        public TalvoTiaCustomerPreferences? CustomerPreferences { get; }

        public Utilizer CurrentUtilizer { get; }

        /// <summary>
        /// Default (uninitialized) until the consents are loaded.
        /// </summary>
        public ImmutableArray<CustomerConsent> CustomerConsents { get; }

        /// <summary>
        /// For example "logged out", "recognized", "logged in".
        /// </summary>
        public string LoginStatus { get; }

        public ProfileState(CustomerCredentials? currentCustomerCredentials, TalvoTiaCustomerPreferences? customerPreferences,
            Utilizer currentUtilizer, ImmutableArray<CustomerConsent> customerConsents, string loginStatus)
        {
            CurrentCustomerCredentials = currentCustomerCredentials;
            CustomerPreferences = customerPreferences;
            CurrentUtilizer = currentUtilizer;
            CustomerConsents = customerConsents;
            LoginStatus = loginStatus;
        }

        public ProfileState WithCustomerCredentials(CustomerCredentials? customerCredentials) =>
            new ProfileState(customerCredentials, CustomerPreferences, CurrentUtilizer, CustomerConsents, LoginStatus);

        public ProfileState WithCustomerPreferences(TalvoTiaCustomerPreferences? customerPreferences) =>
            new ProfileState(CurrentCustomerCredentials, customerPreferences, CurrentUtilizer, CustomerConsents, LoginStatus);

        public ProfileState WithCurrentUtilizer(Utilizer utilizer) =>
            new ProfileState(CurrentCustomerCredentials, CustomerPreferences, utilizer, CustomerConsents, LoginStatus);

        /// <summary>
        /// A null sequence gives a default ImmutableArray, the same "not loaded" value as before
        /// loading, and enumerating a default ImmutableArray throws. Readers must check IsDefault
        /// first. An empty sequence gives an empty, loaded array instead.
        /// </summary>
        public ProfileState WithCustomerConsents(IEnumerable<CustomerConsent> customerConsents) =>
            new ProfileState(CurrentCustomerCredentials, CustomerPreferences, CurrentUtilizer,
                customerConsents == null ? default : customerConsents.ToImmutableArray(), LoginStatus);

        /// <summary>
        /// Replaces LoginStatus only; the other four properties are carried over unchanged.
        /// </summary>
        public ProfileState WithLogStatus(string loginStatus) =>
            new ProfileState(CurrentCustomerCredentials, CustomerPreferences, CurrentUtilizer, CustomerConsents, loginStatus);
    }
}
