/*
 * Drives the profile tab by reading the current customer and preferences from the TalvoTia store
 * and handing them, with the device's biometric authentication type, to a ProfilePresenter.
 * Configure gives the presenter one callback per profile action. Those callbacks push full-screen
 * components or web views through the Router, open URLs from the app configuration in the browser,
 * send the user to the system settings, request location permission, show credits HTML loaded from
 * embedded resources, and sign out. Initialize and Configure both depend on CreatePresenter having
 * produced a ProfilePresenter.
 */
using System;
using System.Threading.Tasks;
using TalvoTia.Store;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Forms.Xform;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using Xamarin.Essentials;
using VueSharp;
using TalvoTia.Ux;
using TalvoTia.Service;
using System.IO;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Service;

namespace TalvoTia.Vue
{
    public class ProfileComponent : TabComponent<bool>, Taggable
    {
        private BiometricAgent BiometricAgent { get; }
        private ConfigurationProvider ConfigurationProvider { get; }
        private TalvoTiaStore Store { get; }
        private SystemAppLevelSettings SystemAppLevelSettings { get; }
        private SigninFlow SigninFlow { get; }
        private LocaleProvider LocaleProvider { get; }
        /// <summary>
        /// Read with null-conditional access; its BridgeParameter, when present, is passed into
        /// every web address this component opens.
        /// </summary>
        private TealiumWebViewBridge TealiumWebViewBridge { get; }
        private Surveyor Surveyor { get; }
        private Router Router { get; }
        /// <summary>
        /// Casts with `as`, so it is null unless CreatePresenter returned a ProfilePresenter, which
        /// the override in this class does.
        /// </summary>
        private ProfilePresenter ProfilePresenter => Presenter as ProfilePresenter;

        public ProfileComponent(
            Router router,
            BiometricAgent biometricAgent,
            ConfigurationProvider configurationProvider,
            TalvoTiaStore store,
            SystemAppLevelSettings systemAppLevelSettings,
            LocaleProvider localeProvider,
            Surveyor surveyor,
            SigninFlow signinFlow,
            TealiumWebViewBridge tealiumWebViewBridge)
        : base()
        {
            SigninFlow = signinFlow;
            Router = router;
            BiometricAgent = biometricAgent;
            ConfigurationProvider = configurationProvider;
            Store = store;
            LocaleProvider = localeProvider;
            SystemAppLevelSettings = systemAppLevelSettings;
            TealiumWebViewBridge = tealiumWebViewBridge;
            Surveyor = surveyor;
        }

        /// <summary>
        /// Awaits the biometric type before initializing the presenter, so the presenter receives
        /// the display customer and the authentication type in a single call.
        /// </summary>
        protected override async Task Initialize(bool state)
        {
            // The `as ... ?` form yields null rather than throwing when the current user is not a
            // TalvoTiaCustomer; the cast on the next line then depends on how Customer conversion
            // treats null.
            var customer = Store.State.ProfileState.CurrentUtilizer as TalvoTiaCustomer?;
            var displayCustomer = ((Customer)customer).ToDisplayCustomer();
            var biometricAuthenticationType = await BiometricAgent.GetSupportedAuthenticationType();

            ProfilePresenter.Initialize(biometricAuthenticationType, displayCustomer);
        }
        /// <summary>
        /// Any exception thrown while wiring the presenter is swallowed, and the returned task
        /// still completes normally.
        /// </summary>
        protected override Task Configure(bool state)
        {
            try
            {
                // Only an explicit true asks the presenter for a biometric choice; a null
                // preference counts the same as false, and so do absent preferences.
                var mustProvideBiometricChoice =
                    Store.State.ProfileState.CustomerPreferences?.ShouldUseBiometricLogin == true;

                ProfilePresenter.Configure(
                    new Veltalix.Forms.PushablePresenter.PushDelegate(HandleChangePasswordTapped),
                    new Veltalix.Forms.PushablePresenter.PushDelegate(HandleChangeEmailTapped),
                    new Veltalix.Forms.PushablePresenter.PushDelegate(HandleChangePinTapped),
                    new ProfilePresenter.BoolDelegate(HandleBiometryActivationStatus),
                    new Action<string>(HandlePersonalConsentTapped),
                    new Action<string>(HandleTermsConditionsTapped),
                    new Action<string>(HandlePrivacyTapped),
                    new Action(HandleNotificationPermissionTapped),
                    new Action(HandleGeolocalizationPermissionTapped),
                    new Action(HandleOpenCredits),
                    new Action(HandleAssistanceTapped),
                    new Func<Task>(HandleSignout),
                    mustProvideBiometricChoice);
            }
            catch (Exception)
            {
            }

            return Task.CompletedTask;
        }

        protected override Presenter CreatePresenter() => new ProfilePresenter();

        protected override Task PresentInternal() => Task.CompletedTask;

        /// <summary>
        /// Builds a preference pair whose two flags are always opposite: mustSet true gives (true,
        /// false), false gives (false, true). The biometric agent decides from the customer and the
        /// old preferences whether the change may be stored. If it may, the new pair is dispatched;
        /// otherwise the presenter is set back to the old should-use value, with null counting as
        /// false. With no stored preferences nothing happens, not even a revert. Being async void,
        /// failures cannot be awaited by the presenter.
        /// </summary>
        public async void HandleBiometryActivationStatus(bool mustSet)
        {
            var customer = Store.State.ProfileState.CurrentUtilizer as Customer;
            var oldBiometricsPreferences = Store.State.ProfileState.CustomerPreferences;

            if (oldBiometricsPreferences != null)
            {
                var newBiometricsPreferences = new ProfileComponentBiometricPreferences(mustSet, !mustSet);
                var canStore = await BiometricAgent.CanStoreBiometricsChoice(
                    customer,
                    oldBiometricsPreferences.Value,
                    newBiometricsPreferences);

                if (canStore)
                {
                    await Store.Dispatch("StoreBiometricsPreferences", newBiometricsPreferences);
                }
                else
                {
                    // Example: old ShouldUseBiometricLogin null and a refused change sends false
                    // to the presenter, turning the toggle back off.
                    var correctedValue = oldBiometricsPreferences.Value.ShouldUseBiometricLogin ?? false;
                    ProfilePresenter.Update(correctedValue);
                }
            }
        }

        /// <summary>
        /// This handler and the change-email, change-PIN and assistance handlers push a full-screen
        /// component with state true.
        /// </summary>
        public async void HandleChangePasswordTapped()
        {
            await Router.PushFullScreenComponent<NewPasswordComponent, bool, bool>(true);
        }

        public async void HandleChangeEmailTapped()
        {
            await Router.PushFullScreenComponent<ChangeEmailComponent, bool, bool>(true);
        }

        public async void HandleChangePinTapped()
        {
            await Router.PushFullScreenComponent<ChangePinComponent, bool, bool>(true);
        }

        private async void HandleAssistanceTapped()
        {
            await Router.PushFullScreenComponent<AssistanceComponent, bool, bool>(true);
        }
        /// <summary>
        /// Does nothing when the app configuration is not a TalvoTiaConfiguration; otherwise
        /// presents the personal-privacy page in an in-app pushable web view titled with
        /// headerTitle.
        /// </summary>
        private async void HandlePersonalConsentTapped(string headerTitle)
        {
            TalvoTiaConfiguration? configuration = await ConfigurationProvider.GetAppConfiguration() as TalvoTiaConfiguration?;

            if (configuration != null)
            {
                // Needs credentials in the profile module, since reading .Value on an empty
                // nullable throws; the customer's web view token goes into the state with the
                // personal-privacy URL.
                TalvoTiaWebViewState state = new TalvoTiaWebViewState(true,
                    Store.ProfileModule.State.CurrentCustomerCredentials.Value.WebViewToken,
                    configuration.Value.PersonalPrivacyUrl, VeltalixWebViewSourceType.Url, true,
                    TealiumWebViewBridge?.BridgeParameter, headerTitle);
                await Router.PresentComponent<TalvoTiaWebViewPushableComponent, TalvoTiaWebViewState, TalvoTiaWebViewResult>(state);
            }
        }

        /// <summary>
        /// Unlike the consent page, the terms page opens in the system browser, with the Tealium
        /// parameter composed into its URL.
        /// </summary>
        private async void HandleTermsConditionsTapped(string headerTitle)
        {
            TalvoTiaConfiguration? configuration = await ConfigurationProvider.GetAppConfiguration() as TalvoTiaConfiguration?;

            if (configuration != null)
            {
                string tealiumQueryParameter = TealiumWebViewBridge?.BridgeParameter;
                await Browser.OpenAsync(configuration.Value.TermsConditionsUrl.ComposeWebViewRootUri(false, null, tealiumQueryParameter));
            }
        }

        /// <summary>
        /// Same path as the terms handler, but for the privacy-information URL.
        /// </summary>
        private async void HandlePrivacyTapped(string headerTitle)
        {
            TalvoTiaConfiguration? configuration = await ConfigurationProvider.GetAppConfiguration() as TalvoTiaConfiguration?;

            if (configuration != null)
            {
                string tealiumQueryParameter = TealiumWebViewBridge?.BridgeParameter;
                await Browser.OpenAsync(configuration.Value.PrivacyInfoUrl.ComposeWebViewRootUri(false, null, tealiumQueryParameter));
            }
        }

        private void HandleNotificationPermissionTapped()
        {
            // Committed before leaving the app so the store can tell that the next return to the
            // app comes from the system settings.
            Store.Commit("SetComesFromSystemSettings", true);
            SystemAppLevelSettings?.Open();
        }

        private async void HandleGeolocalizationPermissionTapped()
        {
            // Starts from a new preferences value when the store holds none, so a customer without
            // preferences goes through the permission-request branch.
            var preferences = new TalvoTiaCustomerPreferences();

            if (Store.ProfileModule.State.CustomerPreferences != null)
            {
                preferences = Store.ProfileModule.State.CustomerPreferences.Value;
            }

            // The popup flag in the stored preferences picks the branch: request the permission in
            // the app, or send the user to the system settings.
            if (!preferences.DidShowLocationPermissionPopup)
            {
                var granted = await Permissions.RequestAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted;

                // Records the inverse of the result with true as the second value, e.g. Granted
                // gives (false, true); later taps read these dispatched preferences to choose a
                // branch.
                preferences = preferences.WithLocationPreferences(!granted, true);
                await Store.Dispatch("StoreCustomerPreferences", preferences);
            }
            else
            {
                Store.Commit("SetComesFromSystemSettings", true);
                SystemAppLevelSettings.Open();
            }
        }

        /// <summary>
        /// Looks up credits HTML for the device language and platform, retrying once with the
        /// fallback language when no resource of the first name exists.
        /// </summary>
        private async void HandleOpenCredits()
        {
            var lang = await LocaleProvider.GetTwoLetterIsoLanguageName();
            var fallbackLanguage = await LocaleProvider.GetTwoLetterIsoFallbackLanguageName();
            // The platform name is lowercased to match the resource names, e.g. "android".
            var platform = DeviceInfo.Platform.ToString().ToLower();
            // Resource names are case-sensitive and embed language and platform, e.g. "fr" on
            // Android gives TalvoTia.i18n.Credits_fr_android.html.
            var fileName = $"TalvoTia.i18n.Credits_{lang.ToLower()}_{platform.ToLower()}.html";
            var stream = GetType().Assembly.GetManifestResourceStream(fileName);

            if (stream == null)
            {
                fileName = $"TalvoTia.i18n.Credits_{fallbackLanguage.ToLower()}_{platform.ToLower()}.html";
                stream = GetType().Assembly.GetManifestResourceStream(fileName);
            }

            // Reads the whole resource into a string, then disposes the stream before the web view
            // is presented.
            var content = new StreamReader(stream).ReadToEnd();
            stream.Dispose();

            // Raw HTML is passed as the source, with no token and no Tealium parameter, and the
            // view is shown modally rather than pushed.
            var state = new TalvoTiaWebViewState (false, null, content,
                          VeltalixWebViewSourceType.Html, true, null, null);
            await Router.PresentComponent<TalvoTiaWebViewModalComponent, TalvoTiaWebViewState, TalvoTiaWebViewResult>(state);
        }

        /// <summary>
        /// Restarts the sign-in flow only after the store has finished the sign-out action.
        /// </summary>
        private async Task HandleSignout()
        {
            await Store.Dispatch("Signout", true);
            SigninFlow.HandleSigninFlow(false);
        }

        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            return null;
        }
        /// <summary>
        /// Both flags are nullable to satisfy BiometricsPreferences, but this component only ever
        /// builds them non-null and opposite to each other.
        /// </summary>
        private readonly struct ProfileComponentBiometricPreferences : BiometricsPreferences
        {
            public bool? ShouldUseBiometricLogin { get; }

            public bool? DeniesUseOfBiometricLogin { get; }

            public ProfileComponentBiometricPreferences(bool? shouldUseBiometricLogin, bool? deniesUseOfBiometricLogin)
            {
                ShouldUseBiometricLogin = shouldUseBiometricLogin;
                DeniesUseOfBiometricLogin = deniesUseOfBiometricLogin;
            }
        }
    }
}
