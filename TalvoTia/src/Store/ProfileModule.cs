/*
 * Keeps the profile part of the store in step with the signed-in customer. Each action reads
 * ProfileState through its ActionContext, calls providers for remote data or local persistence,
 * and records results by committing mutations named after the mutation classes.
 * RetrieveCustomerCredentials turns a sign-in result into credentials. BindCustomer and
 * UpdateLocalCustomer build the customer from those credentials, and the preference actions merge
 * payloads into the current customer's stored preferences. Most actions need
 * CurrentCustomerCredentials or CurrentUtilizer to be in state already; without them some throw
 * and others return without doing anything. Signout undoes the bound data and resets the store.
 */
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Provider.Core;
using Veltalix.Model;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using TalvoTia.Service;
using VueSharp;
using VuexSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using PermissionStatus = Xamarin.Essentials.PermissionStatus;

namespace TalvoTia.Store
{
    /// <summary>
    /// Binds the customer for the current credentials. It takes the customer from the
    /// UtilizerProvider cache when present, otherwise fetches and caches it, and then makes sure
    /// preferences exist for that customer.
    /// </summary>
    public class BindCustomer : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }
        private CustomerPreferencesProvider CustomerPreferencesProvider { get; }
        private CustomerDataProvider CustomerDataProvider { get; }
        private TalvoTiaStore Store { get; }

        public BindCustomer(UtilizerProvider utilizerProvider, CustomerPreferencesProvider customerPreferencesProvider, CustomerDataProvider customerDataProvider, TalvoTiaStore store)
        {
            UtilizerProvider = utilizerProvider;
            CustomerPreferencesProvider = customerPreferencesProvider;
            CustomerDataProvider = customerDataProvider;
            Store = store;
        }

        /// <summary>
        /// The payload is not read; everything comes from the credentials already in state.
        /// </summary>
        public async Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            // Without credentials there is no customer id to look up, so binding fails with
            // UnknownCustomerCredentialsException before any state is changed.
            if (context.State.CurrentCustomerCredentials == null)
            {
                throw new UnknownCustomerCredentialsException();
            }
            // A cached TalvoTiaCustomer skips the network call entirely. Any other result,
            // including a customer of a different type, goes through the fetch below.
            if (!(UtilizerProvider.GetCustomer(context.State.CurrentCustomerCredentials.Value.CustomerId) is TalvoTiaCustomer customer))
            {
                var customerDataResult = await CustomerDataProvider.GetCustomerData(context.State.CurrentCustomerCredentials.Value.CustomerId);
                if (customerDataResult.CallStatus == CallStatus.Success)
                {
                    if (customerDataResult.Data is TalvoTiaCustomerData customerData)
                    {
                        // The customer id comes from the credentials, not from the fetched data;
                        // the remaining fields come from the response.
                        customer = new TalvoTiaCustomer(context.State.CurrentCustomerCredentials.Value.CustomerId,
                            customerData.Email, customerData.FirstName, customerData.LastName,
                            customerData.ProfileId, customerData.MustViewWizard);
                        UtilizerProvider.SetCustomer(customer);
                        // The fetched data also carries a web view token. It is folded into a copy
                        // of the current credentials and stored through the
                        // StoreCustomerCredentials action. This happens only on the fetch path,
                        // not when the customer was cached.
                        var customerCredentials = context.State.CurrentCustomerCredentials.Value.WithWebViewToken(customerData.WebViewToken);
                        await Store.Dispatch("StoreCustomerCredentials", customerCredentials);
                    }
                    else
                    {
                        throw new UnknownCustomerCredentialsException();
                    }
                }
                else
                {
                    // A failed call is split in two: an expired token raises TokenExpiredException
                    // so callers can tell it apart, and every other failure status is reported as
                    // unknown credentials.
                    if (customerDataResult.CallStatus.IsTokenExpiredStatus())
                    {
                        throw new TokenExpiredException();
                    }
                    throw new UnknownCustomerCredentialsException();
                }
            }

            // Both the cached and the fetched path reach this line, so `customer` is assigned here
            // in either case.
            context.Commit(nameof(SetCurrentUtilizer), customer);
            // Preferences are looked up with GetBiometricsPreferences by customer id. When nothing
            // of type TalvoTiaCustomerPreferences comes back, empty defaults are created and saved
            // so later actions find a value. Either way they are then committed to state.
            if (!(CustomerPreferencesProvider.GetBiometricsPreferences(customer.Id) is TalvoTiaCustomerPreferences customerPreferences))
            {
                customerPreferences = new TalvoTiaCustomerPreferences();
                CustomerPreferencesProvider.SetCustomerPreferences(customer.Id, customerPreferences);
            }
            context.Commit(nameof(SetCurrentCustomerPreferences), customerPreferences);
        }
    }

    /// <summary>
    /// Loads the current customer's consents into state. Missing credentials or a failed call end
    /// the action silently, leaving whatever consents state already held.
    /// </summary>
    public class LoadCustomerConsents : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }
        private CustomerPreferencesProvider CustomerPreferencesProvider { get; }
        private CustomerDataProvider CustomerDataProvider { get; }
        private TalvoTiaStore Store { get; }

        public LoadCustomerConsents(UtilizerProvider utilizerProvider, CustomerPreferencesProvider customerPreferencesProvider, CustomerDataProvider customerDataProvider, TalvoTiaStore store)
        {
            UtilizerProvider = utilizerProvider;
            CustomerPreferencesProvider = customerPreferencesProvider;
            CustomerDataProvider = customerDataProvider;
            Store = store;
        }

        public async Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            var customerCredentials = context.State.CurrentCustomerCredentials;
            if (customerCredentials == null) return;

            var getCustomerConsentsResult = await CustomerDataProvider.GetCustomerConsents(customerCredentials.Value.CustomerId);
            // Only a successful result reaches the commit, and its data is passed on unchanged.
            if (getCustomerConsentsResult.CallStatus != CallStatus.Success) return;
            context.Commit(nameof(SetCurrentCustomerConsents), getCustomerConsentsResult.Data);
        }
    }

    /// <summary>
    /// Exchanges the authorization code and code verifier from a SigninResult payload for customer
    /// credentials.
    /// </summary>
    public class RetrieveCustomerCredentials : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }
        private VeltalixConnectAuthorizationProvider VeltalixConnectAuthorizationProvider { get; }

        public RetrieveCustomerCredentials(UtilizerProvider utilizerProvider, VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider)
        {
            UtilizerProvider = utilizerProvider;
            VeltalixConnectAuthorizationProvider = veltalixConnectAuthorizationProvider;
        }

        public async Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            // Any payload that is not a SigninResult, including null, is treated as unknown
            // credentials.
            if (!(payload is SigninResult signinResult)) throw new UnknownCustomerCredentialsException();
            var credentialsResult = await VeltalixConnectAuthorizationProvider.GetCustomerCredentials(signinResult.AuthorizationCode, signinResult.CodeVerifier);
            if (credentialsResult.CallStatus == CallStatus.Success)
            {
                // Credentials are persisted and awaited before they are committed, so state
                // changes only after the save completes. A failed exchange throws and changes
                // neither.
                await UtilizerProvider.SetCustomerCredentials(credentialsResult.Data);
                context.Commit(nameof(SetCurrentCustomerCredentials), credentialsResult.Data);
            }
            else
            {
                throw new UnknownCustomerCredentialsException();
            }
        }
    }

    /// <summary>
    /// Signs the customer out. A payload of boolean true makes it a hard sign-out that also forgets
    /// payment history and the customer's preferences. Any other payload, including false or null,
    /// keeps them.
    /// </summary>
    public class Signout : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }
        private Router Router { get; }
        private SigninFlow SigninFlow { get; }
        private VeltalixConnectAuthorizationProvider VeltalixConnectAuthorizationProvider { get; }
        private CustomerPreferencesProvider CustomerPreferencesProvider { get; }
        private TalvoTiaStore Store { get; }
        private PaymentHistoric PaymentHistoric { get; }

        public Signout(UtilizerProvider utilizerProvider, Router router, SigninFlow signinFlow, VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider, CustomerPreferencesProvider customerPreferencesProvider, TalvoTiaStore store, PaymentHistoric paymentHistoric)
        {
            Router = router;
            SigninFlow = signinFlow;
            UtilizerProvider = utilizerProvider;
            VeltalixConnectAuthorizationProvider = veltalixConnectAuthorizationProvider;
            CustomerPreferencesProvider = customerPreferencesProvider;
            Store = store;
            PaymentHistoric = paymentHistoric;
        }

        public async Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            var hardSignout = payload is bool boolPayload && boolPayload;
            // All clean-up keyed by customer id sits inside this check and runs before credentials
            // are committed as null. Each step reads CustomerId through
            // CurrentCustomerCredentials.Value, which throws once the nullable credentials are
            // null.
            if (context.State.CurrentCustomerCredentials != null)
            {
                UtilizerProvider.ClearCustomer(context.State.CurrentCustomerCredentials.Value.CustomerId);
                context.Commit(nameof(SetCurrentUtilizer), null);
                // The cached customer and its PIN are cleared for this id on every sign-out, soft
                // or hard.
                UtilizerProvider.ClearCustomerPin(context.State.CurrentCustomerCredentials.Value.CustomerId);
                if (hardSignout)
                {
                    PaymentHistoric.Forget();
                    // Writing null preferences for this id and committing null removes them both
                    // from storage and from state.
                    CustomerPreferencesProvider.SetCustomerPreferences(context.State.CurrentCustomerCredentials.Value.CustomerId, null);
                    context.Commit(nameof(SetCurrentCustomerPreferences), null);
                }
                await UtilizerProvider.ClearCustomerCredentials();
                context.Commit(nameof(SetCurrentCustomerCredentials), null);
                await Router.UnpresentRootComponent();
            }
            // The root component is unpresented only when someone was signed in. The
            // SignoutComponent is presented and the store state re-initialised even when no
            // credentials were present.
            await Router.PresentComponent<SignoutComponent, bool, bool>(true);
            Store.InitState();
        }
    }

    /// <summary>
    /// Replaces the biometrics part of the current customer's preferences, starting from defaults
    /// when none are in state. The result is written to both state and the preferences provider.
    /// </summary>
    public class StoreBiometricsPreferences : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }
        private CustomerPreferencesProvider CustomerPreferencesProvider { get; }
        public StoreBiometricsPreferences(UtilizerProvider utilizerProvider, CustomerPreferencesProvider customerPreferencesProvider)
        {
            UtilizerProvider = utilizerProvider;
            CustomerPreferencesProvider = customerPreferencesProvider;
        }

        public Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            // A payload of another type gives null here, and that null is passed on to
            // WithBiometricsPreferences as is.
            var biometricsPreferences = payload as BiometricsPreferences;
            // Without a bound TalvoTiaCustomer there is no id to save under, so nothing changes.
            if (!(context.State.CurrentUtilizer is TalvoTiaCustomer customer)) return Task.CompletedTask;
            var customerBiometricsPreferences = (context.State.CustomerPreferences ?? new TalvoTiaCustomerPreferences()).WithBiometricsPreferences(biometricsPreferences);
            context.Commit(nameof(SetCurrentCustomerPreferences), customerBiometricsPreferences);
            CustomerPreferencesProvider.SetCustomerPreferences(customer.Id, customerBiometricsPreferences);

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Commits credentials to state and hands them to the UtilizerProvider for saving. BindCustomer
    /// and UpdateLocalCustomer dispatch this action after attaching a web view token.
    /// </summary>
    public class StoreCustomerCredentials : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }

        public StoreCustomerCredentials(UtilizerProvider utilizerProvider)
        {
            UtilizerProvider = utilizerProvider;
        }

        public Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            // Payloads that are not CustomerCredentials are ignored, so this action cannot clear
            // credentials; Signout does that with a direct commit.
            if (payload is CustomerCredentials customerCredentials)
            {
                context.Commit(nameof(SetCurrentCustomerCredentials), customerCredentials);
                UtilizerProvider.SetCustomerCredentials(customerCredentials);
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Merges location and push preferences into the current customer's preferences, then stores
    /// the result in state and in the preferences provider.
    /// </summary>
    public class StoreLocationAndPushPreferences : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }
        private CustomerPreferencesProvider CustomerPreferencesProvider { get; }

        public StoreLocationAndPushPreferences(UtilizerProvider utilizerProvider, CustomerPreferencesProvider customerPreferencesProvider)
        {
            UtilizerProvider = utilizerProvider;
            CustomerPreferencesProvider = customerPreferencesProvider;
        }

        public Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            // The payload is tested against both types; for a payload of only one of them, the
            // other variable is null.
            var locationPreferences = payload as LocationPreferences;
            var pushPreferences = payload as PushPreferences;
            if (!(context.State.CurrentUtilizer is TalvoTiaCustomer customer)) return Task.CompletedTask;
            // A null location preference passes null for DidDenyLocation and false for the popup
            // flag, and a null push preference passes null for DidDenyPush. What the With methods
            // do with those values decides whether older settings survive.
            var customerBiometricsPreferences = (context.State.CustomerPreferences ?? new TalvoTiaCustomerPreferences())
                .WithLocationPreferences(locationPreferences?.DidDenyLocation, locationPreferences != null && locationPreferences.DidShowLocationPermissionPopup)
                .WithPushPreferences(pushPreferences?.DidDenyPush);
            context.Commit(nameof(SetCurrentCustomerPreferences), customerBiometricsPreferences);
            CustomerPreferencesProvider.SetCustomerPreferences(customer.Id, customerBiometricsPreferences);

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reconciles the stored tracking preference with the tracking permission the platform reports.
    /// It dispatches StoreCustomerPreferences only when there is something to record.
    /// </summary>
    public class SyncTrackingPreferences : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }
        private PermissionProvider PermissionProvider { get; }
        private AnalyticsProvider AnalyticsProvider { get; }
        public SyncTrackingPreferences(UtilizerProvider utilizerProvider, PermissionProvider permissionProvider, AnalyticsProvider analyticsProvider)
        {
            UtilizerProvider = utilizerProvider;
            PermissionProvider = permissionProvider;
            AnalyticsProvider = analyticsProvider;
        }

        public async Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            if (!(context.State.CurrentUtilizer is TalvoTiaCustomer customer)) return;
            var customerPreferences = context.State.CustomerPreferences;
            var didBind = false;
            // Defaults are committed first, so the customer has preferences in state even when
            // nothing below is recorded.
            if (!customerPreferences.HasValue)
            {
                customerPreferences = new TalvoTiaCustomerPreferences();
                context.Commit(nameof(SetCurrentCustomerPreferences), customerPreferences);
            }
            PermissionStatus? trackingStatus = null;
            // Once a tracking choice has been recorded (DidDenyTracking not null), every
            // permission status is acted on. Before that, only Granted counts, so a Denied or
            // Unknown status for a customer with no recorded choice leaves preferences untouched.
            if (customerPreferences.Value.DidDenyTracking != null)
            {
                trackingStatus = await PermissionProvider.CheckTrackingPermission();
            }
            else
            {
                var checkTrackingPermission = await PermissionProvider.CheckTrackingPermission();
                if (checkTrackingPermission == PermissionStatus.Granted)
                {
                    trackingStatus = checkTrackingPermission;
                }
            }
            // Example: recorded choice true and permission now Granted gives
            // WithTrackingPreferences(false). A recorded false and status Denied gives true, and
            // status Unknown gives null.
            if (trackingStatus != null && trackingStatus == PermissionStatus.Granted)
            {
                didBind = true;
                customerPreferences = customerPreferences.Value.WithTrackingPreferences(false);
            }
            else if (trackingStatus != null && trackingStatus != PermissionStatus.Granted)
            {
                didBind = true;
                // Unknown maps to null rather than true, so an unanswered permission prompt is not
                // recorded as a denial.
                var didDenyTracking = trackingStatus.Value != PermissionStatus.Unknown
                    ? (bool?) true
                    : null;
                customerPreferences = customerPreferences.Value.WithTrackingPreferences(didDenyTracking);
            }
            if (didBind)
            {
                // The updated preferences are handed to the StoreCustomerPreferences action by
                // name rather than committed here.
                await context.Dispatch("StoreCustomerPreferences", customerPreferences);
            }
        }
    }

    /// <summary>
    /// Refetches the customer data on every call, unlike BindCustomer, which reuses a cached
    /// customer. It refreshes the cache, state and credentials from the response and does not touch
    /// preferences.
    /// </summary>
    public class UpdateLocalCustomer : Action<ProfileState, TalvoTiaState>
    {
        private UtilizerProvider UtilizerProvider { get; }
        private CustomerPreferencesProvider CustomerPreferencesProvider { get; }
        private CustomerDataProvider CustomerDataProvider { get; }
        private VeltalixConnectAuthorizationProvider VeltalixConnectAuthorizationProvider { get; }

        public UpdateLocalCustomer(UtilizerProvider utilizerProvider, CustomerPreferencesProvider customerPreferencesProvider, CustomerDataProvider customerDataProvider, VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider)
        {
            UtilizerProvider = utilizerProvider;
            CustomerPreferencesProvider = customerPreferencesProvider;
            CustomerDataProvider = customerDataProvider;
            VeltalixConnectAuthorizationProvider = veltalixConnectAuthorizationProvider;
        }

        public async Task Execute(ActionContext<ProfileState, TalvoTiaState> context, object payload)
        {
            if (context.State.CurrentCustomerCredentials == null)
            {
                throw new UnknownCustomerCredentialsException();
            }
            // Error handling matches BindCustomer. Missing credentials, a non-success status or
            // data of the wrong type throw UnknownCustomerCredentialsException, and an expired
            // token throws TokenExpiredException.
            var customerDataResult = await CustomerDataProvider.GetCustomerData(context.State.CurrentCustomerCredentials.Value.CustomerId);
            if (customerDataResult.CallStatus == CallStatus.Success)
            {
                if (customerDataResult.Data is TalvoTiaCustomerData customerData)
                {
                    var customer = new TalvoTiaCustomer(context.State.CurrentCustomerCredentials.Value.CustomerId,
                        customerData.Email, customerData.FirstName, customerData.LastName,
                        customerData.ProfileId, customerData.MustViewWizard);
                    UtilizerProvider.SetCustomer(customer);
                    context.Commit(nameof(SetCurrentUtilizer), customer);
                    // The utilizer is already committed, so the customer is in state before the
                    // credentials carrying the new web view token are saved through
                    // StoreCustomerCredentials.
                    var customerCredentials = context.State.CurrentCustomerCredentials.Value.WithWebViewToken(customerData.WebViewToken);
                    await context.Dispatch("StoreCustomerCredentials", customerCredentials);
                }
                else
                {
                    throw new UnknownCustomerCredentialsException();
                }
            }
            else
            {
                if (customerDataResult.CallStatus.IsTokenExpiredStatus())
                {
                    throw new TokenExpiredException();
                }

                throw new UnknownCustomerCredentialsException();
            }
        }
    }
}
