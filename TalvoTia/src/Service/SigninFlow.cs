/*
 * Drives sign-in until the main tabs are shown, repeating the whole cycle until a customer is
 * signed in and every later stage succeeds. A stored customer with credentials goes through
 * biometrics or PIN; otherwise the connect page collects credentials. Then PIN and biometrics
 * setup, wallet loading, web onboarding, permission prompts and mandatory data loading run in
 * order, and a failure at any stage dispatches Signout and starts over. State is shared through
 * the TalvoTiaStore, read from State.ProfileState and changed by Dispatch and Commit, while the
 * Router presents each page and returns the user's answer. Recoverable failures show a courtesy
 * page whose RetryMode answer chooses between retrying a step and giving up.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model;
using Veltalix.Model.Core;
using TalvoTia.Extension;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Vue;
using VueSharp;
using Xamarin.Essentials;

namespace TalvoTia.Service
{
    /// <summary>
    /// Holds its injected services for the life of the instance and keeps no sign-in state in
    /// fields; every customer, credential and preference value is read back from the store at the
    /// moment it is needed.
    /// </summary>
    public class SigninFlow
    {
        private TalvoTiaStore Store { get; }
        private BiometricAgent BiometricAgent { get; }
        private Router Router { get; }
        private Veltalix.Provider.Core.CustomerPreferencesProvider CustomerPreferencesProvider { get; }
        private Veltalix.Provider.Core.CatalogProvider CatalogProvider { get; }

        private ComponentFactory ComponentFactory { get; }
        private Bootstrapper Bootstrapper { get; }
        private Veltalix.Provider.Core.ConfigurationProvider ConfigurationProvider { get; }
        private Pusher Pusher { get; }
        private Veltalix.Forms.Provider.Core.PermissionProvider PermissionProvider { get; }
        private Veltalix.Provider.Core.UtilizerProvider UtilizerProvider { get; }

        private TealiumWebViewBridge TealiumWebViewBridge { get; }
        private Veltalix.Forms.Service.Core.CustomerLocator CustomerLocator { get; }

        private Veltalix.Forms.Service.TamperGuardian TamperGuardian { get; }

        private Veltalix.Forms.Service.TealiumService TealiumService { get; }

        private Veltalix.Forms.Service.Core.Surveyor Surveyor { get; }

        private Model.PaymentHistoric PaymentHistoric { get; }
        private Veltalix.Forms.Service.Core.Deeplinker Deeplinker { get; }
        /// <summary>
        /// The loader instance that TryDisposeUnusedLoaderPage unpresents once the tab bar is
        /// shown, unless the router's mounted component is a loader.
        /// </summary>
        private LoaderPageComponent LoaderPageComponent { get; }


        /// <summary>
        /// Null when Router is not a TalvoTiaRouter.
        /// </summary>
        private TalvoTiaRouter TalvoTiaRouter => Router as TalvoTiaRouter;

        /// <summary>
        /// Keeps each dependency exactly as passed; none is checked for null here, and the methods
        /// below use them directly.
        /// </summary>
        public SigninFlow(TalvoTiaStore store,
            BiometricAgent biometricAgent,
            Router router,
            Veltalix.Provider.Core.CustomerPreferencesProvider customerPreferencesProvider,
            Veltalix.Provider.Core.CatalogProvider catalogProvider,
            ComponentFactory componentFactory,
            Bootstrapper bootstrapper,
            Veltalix.Provider.Core.ConfigurationProvider configurationProvider,
            Pusher pusher,
            LoaderPageComponent loaderPageComponent,
            Veltalix.Forms.Provider.Core.PermissionProvider permissionProvider,
            Veltalix.Provider.Core.UtilizerProvider utilizerProvider,
            TealiumWebViewBridge tealiumWebViewBridge,
            Veltalix.Forms.Service.Core.CustomerLocator customerLocator,
            TamperGuardian tamperGuardian,
            TealiumService tealiumService,
            Veltalix.Forms.Service.Core.Surveyor surveyor,
            Model.PaymentHistoric paymentHistoric,
            Veltalix.Forms.Service.Core.Deeplinker deeplinker
            )
        {
            this.Store = store;
            BiometricAgent = biometricAgent;
            Router = router;
            CustomerPreferencesProvider = customerPreferencesProvider;
            CatalogProvider = catalogProvider;
            ComponentFactory = componentFactory;
            Bootstrapper = bootstrapper;
            ConfigurationProvider = configurationProvider;
            Pusher = pusher;
            LoaderPageComponent = loaderPageComponent;
            PermissionProvider = permissionProvider;
            UtilizerProvider = utilizerProvider;
            TealiumWebViewBridge = tealiumWebViewBridge;
            CustomerLocator = customerLocator;
            this.TamperGuardian = tamperGuardian;
            this.TealiumService = tealiumService;
            this.Surveyor = surveyor;
            this.PaymentHistoric = paymentHistoric;
            this.Deeplinker = deeplinker;
        }

        /// <summary>
        /// Returns void, so callers cannot await it. The while loop only ends once canEnterApp is
        /// true, so the app is entered only after a full successful pass.
        /// </summary>
        public async void HandleSigninFlow(bool forceFullSignin = false)
        {
            //ReloadPasswords Hydrate
            PaymentHistoric.Hydrate();

            InitSurveyor();

            //Tealium WebView Bridge
            TealiumService.GetTealium();
            TealiumWebViewBridge.Initialize();

            // The signin loop will break when everything's OK or when we want to delegate to the next routine
            var canEnterApp = false;
            while (!canEnterApp)
            {
                Model.TalvoTiaCustomer? customer = null;
                CustomerCredentials? credentials = null;

                // Runs on every pass of the outer loop, including the passes that follow a
                // Signout.
                await Store.Dispatch("LoadAppPreferences");

                // forceFullSignin never changes inside the loop, so when it is true every pass
                // skips the stored user and takes the connect-page path.
                if (!forceFullSignin)
                {
                    await Store.Dispatch("LoadCurrentUtilizer");
                    // The nullable cast yields null when the current utilizer is not a
                    // TalvoTiaCustomer, which also sends this pass to the unknown-user path.
                    customer = Store.State.ProfileState.CurrentUtilizer as Model.TalvoTiaCustomer?;
                    credentials = Store.State.ProfileState.CurrentCustomerCredentials;
                }

                if (customer != null && credentials != null)
                {
                    // HandleKnownUtilizerSignin either returns true or throws, so this loop ends
                    // on success or on the first exception; the exception leaves canEnterApp false
                    // and the outer loop starts again from LoadAppPreferences.
                    while (true)
                    {
                        try
                        {
                            if (await HandleKnownUtilizerSignin(customer.Value, credentials.Value))
                            {
                                canEnterApp = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // HandleUnknownUtilizerSignin returns false when the courtesy page answers
                    // anything other than RetryGetData; this loop then calls it again, which
                    // presents the connect page afresh. Only an exception breaks out to the outer
                    // loop.
                    while (true)
                    {
                        try
                        {
                            if (await HandleUnknownUtilizerSignin())
                            {
                                canEnterApp = true;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                            break;
                        }
                    }
                }

                // The stages after sign-in run in a fixed order: PIN and biometrics setup,
                // wallets, web onboarding, permission prompts, then mandatory data. A false result
                // or exception at any stage signs out, so the next pass starts from the beginning.
                if (canEnterApp)
                {

                    try
                    {
                        await PreOnboarding();

                        if (await TryAndLoadWallets())
                        {
                            canEnterApp = await CheckOnboarding();
                            if (canEnterApp)
                            {
                                await OnboardingSegue();

                                Router.PresentComponent<LoaderPageComponent, bool, bool>(true);
                                // Only the first value of the tuple is used; a token-expired
                                // result and any other failed load are both handled by the same
                                // Signout.
                                var (canEnterAppStatus, _) = await LoadMandatoryData();
                                canEnterApp = canEnterAppStatus;
                                if (!canEnterApp) await Store.Dispatch("Signout", false);
                            }
                            else
                            {
                                canEnterApp = false;
                                await Store.Dispatch("Signout", false);
                            }
                        }
                        else
                        {
                            canEnterApp = false;
                            await Store.Dispatch("Signout", false);
                        }
                    }
                    catch (WebViewException)
                    {
                        // Every catch here does the same thing as the general one: sign out
                        // without the flag and let the outer loop run again.
                        canEnterApp = false;

                        await Store.Dispatch("Signout", false);
                    }
                    catch (OnboardingException)
                    {
                        canEnterApp = false;

                        await Store.Dispatch("Signout", false);
                    }
                    catch (UnknownCustomerCredentialsException)
                    {
                        canEnterApp = false;

                        await Store.Dispatch("Signout", false);
                    }
                    catch (Exception)
                    {
                        canEnterApp = false;

                        await Store.Dispatch("Signout", false);
                    }
                }
            }

            // CAN ENTER APP
            HousekeepPushes();
            // Reached only after a pass in which sign-in, wallets, onboarding and mandatory data
            // all succeeded.
            EnterApp();
        }

        private void HousekeepPushes()
        {
            // Only a TalvoTiaCustomer has its alias synced; any other utilizer type skips the
            // call.
            if (Store.State.ProfileState.CurrentUtilizer is Model.TalvoTiaCustomer customer)
            {
                try
                {
                    // Any exception from SyncAlias is swallowed, so a failed sync never stops
                    // EnterApp from running.
                    Pusher.SyncAlias(customer);
                }
                catch (Exception)
                {
                    // Nothing, should stop being thrown from Pusher.
                }
            }
        }

        // Sign In handlers
        private async Task<bool> HandleKnownUtilizerSignin(TalvoTiaCustomer customer, CustomerCredentials customerCredentials)
        {
            //Commit login status
            Store.Commit("SetLoginStatus", "recognized");

            //Loop Flag
            var didSignin = false;

            //Retry mode
            var retryMode = RetryMode.RetrySignin;
            // Records that biometrics or PIN has passed during this call, so a later retry of the
            // data steps does not ask again.
            var didAuthenticate = false;

            // Each pass binds the customer and permissions again. Until the user has passed
            // biometrics or PIN, or while retryMode is RetrySignin, they must pass it; otherwise the
            // pass skips straight to the tamper check and bootstrap.
            while (!didSignin)
            {
                try
                {
                    var canProceed = false;

                    //Store will continue on with the contextToken
                    await Store.Dispatch("BindCustomer", null);

                    //Settings Permissions
                    await this.Store.BindPermissions();

                    // Example: on the first pass the PIN succeeds but Bootstrap throws; the
                    // courtesy page returns RetryGetData, and with didAuthenticate true the second
                    // pass goes straight to the tamper check and bootstrap.
                    if (retryMode == RetryMode.RetrySignin || !didAuthenticate)
                    {
                        //Try biometrics signin
                        var result = await TryBiometricsSignin(customer, customerCredentials);


                        // Reached when the device cannot do biometrics, the customer does not use
                        // biometric sign-in, or the biometrics page itself asked for another
                        // method.
                        if (result == AutoSigninResult.ShouldUseAlternativeSignin)
                        {
                            //Try PIN Signin
                            result = await TryPinSignin(customer, customerCredentials);

                            //Manage
                            if (result == AutoSigninResult.Authenticated)
                            {
                                Store.Commit("SetLoginStatus", "logged in");
                                // A PIN result that is neither Authenticated nor ShouldChangeUser leaves
                                // canProceed false, so the loop binds again and restarts with the
                                // biometrics attempt.
                                canProceed = true;
                            }
                            else if (result == AutoSigninResult.ShouldChangeUser)
                            {
                                await Store.Dispatch("Signout", false);
                                // The UnknownCustomerCredentialsException handler below in this
                                // same method catches this throw, dispatches Signout again and
                                // rethrows it to HandleSigninFlow, which abandons the known-user
                                // path.
                                throw new UnknownCustomerCredentialsException();
                            }
                        }
                        else
                        {
                            // Reached whenever the biometrics result was not
                            // ShouldUseAlternativeSignin.
                            Store.Commit("SetLoginStatus", "logged in biometric");
                            canProceed = true;
                        }
                    }
                    else
                    {
                        //Retry data
                        canProceed = true;
                    }

                    //Now proceed with the implicit signin
                    if (canProceed)
                    {
                        // Set before the tamper check and bootstrap, so an exception in either of
                        // them still counts the user as authenticated for the retry.
                        didAuthenticate = true;

                        //Tamper check
                        await CheckTampering();

                        //Loading View
                        Router.PresentComponent<LoaderPageComponent, bool, bool>(true);

                        //Bootstrapping the application
                        await Bootstrapper.Bootstrap();

                        //Change retry mode
                        retryMode = RetryMode.RetryGetData;

                        //Refresh customer (given all this might have taken some time...)
                        await Store.Dispatch("UpdateLocalCustomer", null);

                        //End the signin loop
                        didSignin = true;
                    }

                }
                catch (TokenExpiredException)
                {
                    // Expired tokens and unknown credentials skip the courtesy page: the customer
                    // is signed out and the exception goes up to HandleSigninFlow.
                    await Store.Dispatch("Signout", false);

                    throw;
                }
                catch (UnknownCustomerCredentialsException)
                {
                    await Store.Dispatch("Signout", false);

                    throw;
                }
                catch (Exception)
                {
                    // RetrySignin gives up on this customer: sign out and rethrow. Any other
                    // answer loops again, asking for biometrics or PIN only if not yet passed.
                    retryMode = await this.Router.PresentComponent<CourtesyPageComponent, CourtesyPageConfiguration, RetryMode>(new CourtesyPageConfiguration(true));

                    // If this is the case even if user requested retry just retry whole cycle
                    if (retryMode == RetryMode.RetrySignin)
                    {
                        await Store.Dispatch("Signout", false);

                        throw;
                    }
                }
            }

            // Always true here, because the loop exits only when didSignin is set; every failure
            // leaves this method as an exception.
            return didSignin;
        }

        /// <summary>
        /// Runs right after sign-in and before wallets load: a customer without a stored PIN sets
        /// one first, then biometrics may be offered.
        /// </summary>
        private async Task PreOnboarding()
        {
            // Both the customer and the credentials must be present in the store; if either is
            // missing the exception below reaches HandleSigninFlow, which signs out.
            if (Store.State.ProfileState.CurrentUtilizer is Model.TalvoTiaCustomer customer
                && Store.State.ProfileState.CurrentCustomerCredentials is CustomerCredentials customerCredentials)
            {
                await CheckExistingPin(customer, customerCredentials);
                await CheckBiometricStatus(customer, customerCredentials);
            }
            else // Never happens, logically...
            {
                throw new UnknownCustomerCredentialsException();
            }
        }

        /// <summary>
        /// Runs after onboarding succeeds: location, then notifications, then tracking permission,
        /// each asked only when its own check allows.
        /// </summary>
        private async Task OnboardingSegue()
        {
            if (Store.State.ProfileState.CurrentUtilizer is Model.TalvoTiaCustomer customer
                && Store.State.ProfileState.CurrentCustomerCredentials is CustomerCredentials customerCredentials)
            {
                await CheckPositionPermissions(customer, customerCredentials);
                await CheckNotificationPermissions(customer, customerCredentials);
                await CheckAndAskTrackingPermission();
            }
            else // Never happens, logically...
            {
                throw new UnknownCustomerCredentialsException();
            }
        }

        /// <summary>
        /// The connect page is presented once per call, and its SigninResult is reused on every
        /// retry of the loop below.
        /// </summary>
        private async Task<bool> HandleUnknownUtilizerSignin()
        {
            //Commit login status
            Store.Commit("SetLoginStatus", "logged out");

            //Loop Flag
            var didSignin = false;

            //Present the as happier page can, since no biometrics flow initialy, showId = true
            var result = await Router.PresentComponent<TalvoTiaConnectComponent, bool, SigninResult>(true);

            //Retry mode
            var retryMode = RetryMode.RetryGetData;

            // Example: retrieving credentials throws, and the courtesy page answers RetryGetData,
            // so the same SigninResult is tried again; any other answer ends the loop with false,
            // and the caller presents the connect page again.
            while (!didSignin && retryMode == RetryMode.RetryGetData)
            {
                try
                {
                    //Try and retrieve customer meta data
                    await Store.Dispatch("RetrieveCustomerCredentials", result);

                    // Bind customer instance into Router, Notifier, Provider scopes
                    await Store.Dispatch("BindCustomer", null);

                    // Both a TalvoTiaCustomer and credentials must be in the store after binding;
                    // otherwise the user is asked whether to retry.
                    if (Store.State.ProfileState.CurrentUtilizer is TalvoTiaCustomer _
                        && Store.State.ProfileState.CurrentCustomerCredentials is CustomerCredentials __)
                    {
                        Store.Commit("SetLoginStatus", "logged in");

                        await this.Bootstrapper.Bootstrap();

                        didSignin = true;
                    }
                    else
                    {
                        // If this is the case even if user requested retry just retry whole cycle
                        retryMode = await this.Router.PresentComponent<CourtesyPageComponent, CourtesyPageConfiguration, RetryMode>(new CourtesyPageConfiguration(true));
                    }
                }
                catch (Exception)
                {
                    // Should retry the whole cycle of asking the user to insert his credentials
                    retryMode = await this.Router.PresentComponent<CourtesyPageComponent, CourtesyPageConfiguration, RetryMode>(new CourtesyPageConfiguration(true));
                }
            }

            return didSignin;
        }


        /// <summary>
        /// Repeats onboarding until DispatchOnboarding returns true. Only WebViewException is
        /// handled here; OnboardingException and UnknownCustomerCredentialsException go straight to
        /// HandleSigninFlow.
        /// </summary>
        private async Task<bool> CheckOnboarding()
        {
            var didCheck = false;

            while (!didCheck)
            {
                try
                {
                    if (Store.State.ProfileState.CurrentUtilizer is TalvoTiaCustomer customer)
                    {
                        didCheck = await DispatchOnboarding(customer);
                    }
                    else
                    {
                        throw new UnknownCustomerCredentialsException();
                    }
                }
                catch (WebViewException exception)
                {
                    // RetrySignin rethrows the web view error so the whole sign-in starts again;
                    // any other answer presents onboarding again.
                    var retryMode = await Router.PresentComponent<CourtesyPageComponent, CourtesyPageConfiguration, RetryMode>(new CourtesyPageConfiguration(true));

                    // If this is the case even if user requested retry just retry whole cycle
                    if (retryMode == RetryMode.RetrySignin)
                    {
                        throw exception;
                    }
                }
            }

            return didCheck;
        }

        /// <summary>
        /// Returns true without showing anything when the customer does not need onboarding.
        /// </summary>
        private async Task<bool> DispatchOnboarding(TalvoTiaCustomer customer)
        {
            var didCheck = true;

            // If it's the first time signing into the app, and this customer did choose to show first time experience, present onboarding
            if (customer.ShouldPerformOnboarding)
            {
                var result = await this.EnterOnboarding();
                // Example: Confirm gives true. Error, Cancel and TokenExpired throw
                // below. Any other status gives false, and CheckOnboarding presents onboarding
                // again.
                didCheck = result.Status == VeltalixWebViewResponseStatus.Confirm;

                switch (result.Status)
                {
                    case VeltalixWebViewResponseStatus.Confirm:
                        // nothing, everything's done, onboarding closed...
                        break;
                    case VeltalixWebViewResponseStatus.Error:
                        throw new WebViewException();
                    case VeltalixWebViewResponseStatus.Cancel:
                        throw new OnboardingException();
                    case VeltalixWebViewResponseStatus.TokenExpired:
                        throw new UnknownCustomerCredentialsException();
                }
            }

            return didCheck;
        }

        /// <summary>
        /// The configuration must be a TalvoTiaConfiguration: otherwise the nullable cast gives
        /// null and .Value throws, which HandleSigninFlow's general catch turns into a Signout.
        /// </summary>
        private async Task<TalvoTiaWebViewResult> EnterOnboarding()
        {
            {
                var configuration = await ConfigurationProvider.GetAppConfiguration() as TalvoTiaConfiguration?;
                // The token is null when the store holds no credentials; it is passed on to the
                // web view as it is.
                var token = this.Store.ProfileModule.State.CurrentCustomerCredentials?.WebViewToken;
                var bridgeParam = TealiumWebViewBridge?.BridgeParameter;
                var url = configuration.Value.OnboardingUrl;
                var parameters = new TalvoTiaWebViewState(true, token, url, VeltalixWebViewSourceType.FixedUrl,true, bridgeParam);

                var result = await Router.PresentComponent<Vue.TalvoTiaWebViewMountableComponent, TalvoTiaWebViewState, TalvoTiaWebViewResult>(parameters);
                return result;
            }
        }

        /// <summary>
        /// The stored preferences are cast to CustomerPreferences, which gives null when they are
        /// another type, and the customer decides from that value whether to present the position
        /// prompt.
        /// </summary>
        private async Task CheckPositionPermissions(TalvoTiaCustomer customer, CustomerCredentials customerCredentials)
        {
            var locationPreferences = Store.State.ProfileState.CustomerPreferences as CustomerPreferences;
            if (customer.ShouldAskForLocationPermissions(locationPreferences))
            {
                await Router.PresentComponent<PermissionComponent, PermissionType, bool>(PermissionType.Position);
            }
        }

        /// <summary>
        /// Works like CheckPositionPermissions, but for notifications.
        /// </summary>
        private async Task CheckNotificationPermissions(TalvoTiaCustomer customer, CustomerCredentials customerCredentials)
        {
            var pushPreferences = Store.State.ProfileState.CustomerPreferences as CustomerPreferences;
            if (customer.ShouldAskForPushPermissions(pushPreferences))
            {
                await Router.PresentComponent<PermissionComponent, PermissionType, bool>(PermissionType.Notification);
            }
        }

        /// <summary>
        /// Devices that cannot do biometric authentication are never asked; otherwise the
        /// customer's biometrics preferences decide whether the consent page appears.
        /// </summary>
        private async Task CheckBiometricStatus(TalvoTiaCustomer customer, CustomerCredentials customerCredentials)
        {
            var canDoBiometrics = await BiometricAgent.CanPerformBiometricAuthentication();
            if (!canDoBiometrics) return;
            var biometricsPreferences = Store.State.ProfileState.CustomerPreferences as BiometricsPreferences;
            if (customer.ShouldAskForBiometrics(biometricsPreferences))
            {
                await AskForBiometrics(customer);
            }
        }

        /// <summary>
        /// No prompt for a utilizer that is not a TalvoTiaCustomer. With no stored preferences the
        /// prompt always appears; with preferences, the customer decides.
        /// </summary>
        private async Task CheckAndAskTrackingPermission()
        {
            var preferences = Store.State.ProfileState.CustomerPreferences;
            var customer = Store.State.ProfileState.CurrentUtilizer as TalvoTiaCustomer?;
            if (customer != null)
            {
                if (preferences == null || customer.Value.ShouldAskForTrackingPermissions(preferences.Value))
                {
                    await AskTrackingPermission();
                }
            }
        }

        /// <summary>
        /// Stores the denial as a flag: Granted stores false and any other status stores true.
        /// Example: the user declines, so status is Denied and true is stored; on a later run
        /// DidDenyTracking is true and the system request is skipped, returning the checked status.
        /// </summary>
        private async Task<PermissionStatus> AskTrackingPermission()
        {
            // Initial check to see if already authorized
            var status = await PermissionProvider.CheckTrackingPermission();

            if (status != PermissionStatus.Granted)
            {
                // If we don't already have a choice in the pref, ask for choice (status == Denied)
                if (!(this.Store.ProfileModule.State.CustomerPreferences is TrackingPreferences pref && pref.DidDenyTracking.GetValueOrDefault()))
                {
                    status = await PermissionProvider.RequestTrackingPermission();

                    var tracking = !(status == PermissionStatus.Granted);
                    // With no stored preferences, a new TalvoTiaCustomerPreferences carries the
                    // tracking choice.
                    var currentPreferences = this.Store.State.ProfileState.CustomerPreferences ?? new TalvoTiaCustomerPreferences();
                    await Store.Dispatch("StoreCustomerPreferences", currentPreferences.WithTrackingPreferences(tracking));
                }
            }
            else
            {
                // An already granted permission is recorded as not denied, so the stored
                // preference matches the system state.
                var currentPreferences = this.Store.State.ProfileState.CustomerPreferences ?? new TalvoTiaCustomerPreferences();
                await Store.Dispatch("StoreCustomerPreferences", currentPreferences.WithTrackingPreferences(false));
            }

            return status;
        }

        /// <summary>
        /// Starts at ShouldUseAlternativeSignin, so when biometrics are unavailable or unwanted the
        /// caller falls through to the PIN.
        /// </summary>
        private async Task<AutoSigninResult> TryBiometricsSignin(TalvoTiaCustomer customer, CustomerCredentials customerCredentials)
        {
            AutoSigninResult result = AutoSigninResult.ShouldUseAlternativeSignin;
            var canPerformBiometricAuthentication = await BiometricAgent.CanPerformBiometricAuthentication();

            var shouldUseBiometrics = canPerformBiometricAuthentication && customer.ShouldUseBiometricsSignin(CustomerPreferencesProvider);

            if (shouldUseBiometrics)
            {
                // We will try biometrics signin, but if that fails we will return false so that we can use other forms of signin
                result = await Router.PresentComponent<BiometricsSigninComponent, bool, AutoSigninResult>(true);
            }

            return result;
        }

        private async Task<AutoSigninResult> TryPinSignin(TalvoTiaCustomer customer, CustomerCredentials customerCredentials)
        {
            // Makes sure a PIN exists before the PIN sign-in page is shown, so a customer without
            // one sets it first.
            await CheckExistingPin(customer, customerCredentials);
            return await Router.PresentComponent<PinSigninComponent, bool, AutoSigninResult>(true);
        }

        private async Task CheckExistingPin(TalvoTiaCustomer customer, CustomerCredentials customerCredentials)
        {
            // The id comes from the store's credentials, not from the parameters; the store must
            // hold credentials here, since .Value on an empty nullable throws.
            var userId = this.Store.State.ProfileState.CurrentCustomerCredentials.Value.CustomerId;
            var customerPin = await UtilizerProvider.GetCustomerPin(userId);
            // Both null and empty count as no PIN and open the PIN setup page.
            if (string.IsNullOrEmpty(customerPin))
            {
                await Router.PresentComponent<PinSetComponent, bool, bool>(true);
            }
        }

        private async Task AskForBiometrics(Veltalix.Model.Core.Customer customer)
        {
            //Ask for customer consent
            var biometricsPreferences = await Router.PresentComponent<AskBiometricsComponent, bool, BiometricsPreferences>(true);

            // The new choice is stored only when the biometric agent accepts it, given the
            // customer's stored biometrics preferences and the answer just collected.
            if (await BiometricAgent.CanStoreBiometricsChoice(customer, CustomerPreferencesProvider.GetBiometricsPreferences(customer.Id), biometricsPreferences))
            {
                await Store.Dispatch("StoreBiometricsPreferences", biometricsPreferences);
            }
        }

        /// <summary>
        /// Called from LoadMandatoryData, so any failure here shows its courtesy page and retries
        /// from LoadCategories.
        /// </summary>
        private async Task EnrollApp()
        {
            // HOME and STORE should be loaded -
            var store = ComponentFactory.CreateComponent<StoreComponent>();
            var home = ComponentFactory.CreateComponent<HomeComponent>();

            //Enroll all tabs for performance
            await Task.WhenAll(home.Enroll(), store.Enroll(), CustomerLocator.GetUserLocationDontAskPermissions());
        }

        /// <summary>
        /// Returns true once LoadAccounts succeeds. A NoWalletException shows the no-wallet page
        /// and returns false, so HandleSigninFlow signs out; other exceptions propagate to its
        /// general catch.
        /// </summary>
        private async Task<bool> TryAndLoadWallets()
        {
            var passed = false;
            while (!passed)
            {
                try
                {
                    await Store.Dispatch("LoadAccounts", null);
                    passed = true;
                }
                catch (NoWalletException _)
                {
                    passed = false;
                    await Router.PresentComponent<NoWalletPageComponent, bool, bool>(true);
                    break;
                }
            }

            return passed;
        }

        /// <summary>
        /// Loads categories, enrolls the home and store tabs, then loads consents, and retries all
        /// three from the start when the user asks. Returns (true, false) on success and (false,
        /// true) on an expired token.
        /// </summary>
        private async Task<(bool canEnterApp, bool isTokenExpired)> LoadMandatoryData()
        {
            var didLoad = false;
            var canEnterApp = false;
            var isTokenExpired = false;
            while (!didLoad)
            {
                try
                {
                    await Store.Dispatch("LoadCategories", null);

                    await EnrollApp();

                    await Store.Dispatch("LoadCustomerConsents", null);

                    didLoad = true;
                    canEnterApp = true;
                }
                catch (TokenExpiredException) // Should Exit flow, will be handled upper in order to appropriately perform sign out
                {
                    didLoad = true;
                    canEnterApp = false;
                    isTokenExpired = true;
                }
                catch (NoWalletException _)
                {
                    // Example: the courtesy page answers RetrySignin, so the loop ends with
                    // canEnterApp still false and the caller signs out; any other answer runs all
                    // three steps again.
                    var retryMode = await Router.PresentComponent<CourtesyPageComponent, CourtesyPageConfiguration, RetryMode>(new CourtesyPageConfiguration(true, true));
                    didLoad = retryMode == RetryMode.RetrySignin;
                }
                catch (Exception e)
                {
                    // Same retry rule as for NoWalletException, but the courtesy page is built
                    // with false instead of true.
                    var retryMode = await Router.PresentComponent<CourtesyPageComponent, CourtesyPageConfiguration, RetryMode>(new CourtesyPageConfiguration(false));
                    didLoad = retryMode == RetryMode.RetrySignin;
                }
            }

            return (canEnterApp, isTokenExpired);
        }

        private void InitSurveyor()
        {
            // Only Android and iOS initialize the Surveyor; on other platforms it stays
            // uninitialized.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                Surveyor.Init("YOUR_ANDROID_SURVEYOR_TOKEN");
            }
            else if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                Surveyor.Init("YOUR_IOS_SURVEYOR_TOKEN");
            }
        }

        /// <summary>
        /// Runs once, after the sign-in loop has succeeded.
        /// </summary>
        private void EnterApp()
        {
            Surveyor.SetCustomParameter("userLoggedin", true);

            var tabItems = new System.Collections.Generic.List<TabBarItemQualification>();
            // Home is the only tab whose first flag is true; the other flags are false for all
            // four tabs.
            tabItems.Add(new TabBarItemQualification("Home", true, false, false));
            tabItems.Add(new TabBarItemQualification("Store", false, false, false));
            tabItems.Add(new TabBarItemQualification("Profile", false, false, false));
            tabItems.Add(new TabBarItemQualification("Transactions", false, false, false));

            var tabBarQualification = new TabBarQualification(tabItems);

            // This aggregates the tab bar component and root-bar component
            Router.PresentComponent<TalvoTiaRootComponent, bool, bool>(true);
            Router.PresentComponent<TalvoTiaTabBarComponent, TabBarQualification, bool>(tabBarQualification);

            //Dispose loader page if not the current mounted	
            this.TryDisposeUnusedLoaderPage();

            // A link that came in while signed out opens now that the tabs are there.
            (this.Deeplinker as TalvoTiaDeeplinker)?.Resolve();
        }

        /// <summary>	
        /// This is used just to dispose the singleton loader component	
        /// This is used due to a race condition between CoupleTokenExpired and EnterApp happening almost simultaneously, usualy due to exceptions being thrown that close the app	
        /// so this just ensures that the loader component is disposed when needed, no more no less - hopefully	
        /// </summary>	
        private void TryDisposeUnusedLoaderPage()
        {
            // Router must be a TalvoTiaRouter here; otherwise TalvoTiaRouter is null and reading
            // the mounted component throws.
            if (!(TalvoTiaRouter.CurrentTcMountedComponent is LoaderPageComponent))
            {
                LoaderPageComponent?.Unpresent();
            }
        }

        private async Task CheckTampering()
        {
            // The popup appears only when tampering is detected and the store says it should be
            // shown; otherwise nothing is stored.
            if (TamperGuardian.WasTampered() && Store.ShouldShowTamperingPopup())
            {
                var catalog = await CatalogProvider.GetLocalCatalog();
                // The popup is awaited inside the argument, so the user answers before anything is
                // stored. DontShowAgain stores true, ShowAgain stores false, and any other answer stores null.
                // Missing app preferences start from their default.
                await Store.Dispatch("StoreAppPreferences", Store.TcContextModule.State.Preferences.GetValueOrDefault().WithDidShowTamperingPopup(await Router.OpenTamperPopup(catalog) switch
                {
                    PopupShowAgainCriteria.DontShowAgain => (bool?)true,
                    PopupShowAgainCriteria.ShowAgain => false,
                    _ => null,
                }));
            }
        }
    }
}
