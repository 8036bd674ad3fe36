/*
 * Runs a two-step password change screen: the user first proves identity with a five-digit PIN on
 * a keypad, or with biometrics, and only then sees the new-password form. Configure must run
 * before anything else, because it loads the app configuration and builds the KeypadManager that
 * the PIN handlers and CanExecuteKeypadCta read. The HasError flag is shared across the keypad
 * handlers: a wrong PIN sets it, and the next key tap or CTA press clears it. A successful change
 * shows a popup whose only button signs out and restarts sign-in. A failed change shows an error
 * snackbar.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Model;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using NGettext;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Service;
using TalvoTia.Store;
using TalvoTia.Ux;
using VueSharp;
using Xamarin.Forms;

namespace TalvoTia.Vue
{
    public class NewPasswordComponent : PushableComponent<bool, bool>, Taggable
    {
        private TalvoTiaStore Store { get; }
        private Router Router { get; }
        private ConfigurationProvider ConfigurationProvider { get; }
        private CatalogProvider CatalogProvider { get; }
        protected PinRetriever PinRetriever { get; }
        protected BiometricAgent BiometricAgent { get; }
        protected CustomerPreferencesProvider CustomerPreferencesProvider { get; }
        protected IdentityProvider IdentityProvider { get; }
        private SigninFlow SigninFlow { get; }
        private UtilizerProvider UtilizerProvider { get; }
        protected KeypadManager KeypadManager { get; set; }
        /// <summary>
        /// Set in Configure. HandlePasswordsTextChanged reads its PasswordRegex, so it is null
        /// until Configure has run.
        /// </summary>
        private Configuration Configuration { get; set; }

        private NewPasswordPresenter NewPasswordPresenter => Presenter as NewPasswordPresenter;
        /// <summary>
        /// True after a wrong PIN. While it is set, the CTA stays enabled, and the next key tap or
        /// CTA press restores the keypad instead of checking a PIN.
        /// </summary>
        private Boolean HasError { get; set; }

        public NewPasswordComponent(
            TalvoTiaStore store,
            Router router,
            CatalogProvider catalogProvider,
            PinRetriever pinRetriever,
            BiometricAgent biometricAgent,
            CustomerPreferencesProvider customerPreferencesProvider,
            ConfigurationProvider configurationProvider,
            IdentityProvider identityProvider,
            SigninFlow signinFlow,
            UtilizerProvider utilizerProvider)
        {
            Store = store;
            Router = router;
            this.ConfigurationProvider = configurationProvider;
            CatalogProvider = catalogProvider;
            PinRetriever = pinRetriever;
            BiometricAgent = biometricAgent;
            CustomerPreferencesProvider = customerPreferencesProvider;
            IdentityProvider = identityProvider;
            SigninFlow = signinFlow;
            UtilizerProvider = utilizerProvider;
        }

        //Asincrono perchè viene chiamato un metodo void nel livello di astrazione
        public override async void OnBackTapped()
        {
            // Pops the screen before completing with true. TrySetResult does not throw if the
            // source was already completed, and the null-conditional skips the call when there is
            // no source.
            await Router.PopComponent<NewPasswordComponent>(true);
            CompletionSource?.TrySetResult(true);
        }

        protected override async Task Configure(bool state)
        {
            // Loaded first, so the regex is available as soon as the presenter can raise
            // text-change events.
            Configuration = await ConfigurationProvider.GetAppConfiguration();
            NewPasswordPresenter.Configure(HandleConfirmPasswordTapped, HandlePasswordsTextChanged, HandlePinForgotten);
            // Wires the presenter's keypad, display and CTA to this component. A CTA press checks
            // the PIN, CanExecuteKeypadCta decides whether the CTA is enabled, and DidTapOnKey
            // clears a shown error.
            KeypadManager = new KeypadManager(KeypadManager.KeypadType.Pin, NewPasswordPresenter.Keypad, NewPasswordPresenter.Display, NewPasswordPresenter.Cta, HandleKeypadCtaPressed, CanExecuteKeypadCta, DidTapOnKey, 99999m);
            await KeypadManager.Configure();
            await base.Configure(state);
        }

        protected override Presenter CreatePresenter()
        {
            return new NewPasswordPresenter();
        }

        protected override Task Initialize(bool state)
        {
            // The screen always starts on the PIN keypad. The password form appears only after a
            // matching PIN or a successful biometric check.
            NewPasswordPresenter.ShowPinKeypad();
            NewPasswordPresenter.Initialize();
            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            // This is async void, so PresentInternal returns before the biometric prompt finishes.
            LaunchBiometryIfPossible();
            return Task.CompletedTask;
        }

        public override void PushedAgain()
        {
        }

        /// <summary>
        /// Bound to the popup's Accedi button. It pops this screen, dispatches Signout with true,
        /// and only then restarts the sign-in flow.
        /// </summary>
        private async void HandleBackToLogin()
        {
            await Router.PopComponent<NewPasswordComponent>(true);
            await Store.Dispatch("Signout", true);
            SigninFlow.HandleSigninFlow();
        }

        private async Task HandleConfirmPasswordTapped(string newPassword, string confirmPassword)
        {
            // Only a TalvoTiaCustomer can change a password; for any other utilizer the tap does
            // nothing and shows no popup or error.
            if (Store.State.ProfileState.CurrentUtilizer is TalvoTiaCustomer talvoTiaCustomer)
            {
                // The catalog is fetched after the call because both the success popup and the
                // failure snackbar need localized text.
                var result = await IdentityProvider.ChangePassword(talvoTiaCustomer.Id, newPassword);
                var catalog = await CatalogProvider.GetLocalCatalog();
                if (result.CallStatus == CallStatus.OK)
                {
                    // The popup cannot be dismissed by tapping outside, so its single button,
                    // which signs out, is the only way to close it.
                    var popupConfiguration = new PopupConfiguration
                    {
                        TopImageName = PopupConfiguration.SuccessImageName,
                        Title = catalog.GetString("Password modificata con successo"),
                        Text = catalog.GetString("Utilizza la tua nuova password per accede all’app"),
                        IsUnclosableTappingOutside = true,
                        ButtonsOrientation = PopupButtonsOrientation.Vertical,
                        PopupTaggingInfo = new PopupTaggingInfo { PageName = "modifica password>successo", PageSection = "account" },
                        ButtonsConfigurations = new List<PopupButtonConfiguration>
                        {
                            new PopupButtonConfiguration
                            {
                                Title = catalog.GetString("Accedi").ToUpper(),
                                Command = new Command(HandleBackToLogin),
                                Type = PopupButtonType.Button,
                                Style = "PrimaryCtaRounded",
                            }
                        },
                    };

                    await Router.PresentComponent<TalvoTiaPopupComponent, PopupConfiguration, PopupShowAgainCriteria>(popupConfiguration);
                }
                else
                {
                    // On any status other than OK the form stays open, so the user can edit and
                    // confirm again.
                    var snackbarTitle = catalog.GetString("Cambio password non riuscito");
                    var snackbarConfiguration = new SnackbarConfiguration(snackbarTitle);
                    await Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfiguration);
                }
            }
        }

        private void HandlePasswordsTextChanged(string pwd, string confirmPwd)
        {
            // A new Regex is built from the configured pattern on every keystroke. A null
            // Configuration throws here, so Configure must have run.
            var regexPsw = new Regex(Configuration.PasswordRegex);
            var result = false;

            // Regex.Match looks for a match anywhere in the string, so an unanchored pattern only
            // needs to occur somewhere in pwd. For example, if pwd matches and confirmPwd differs
            // by one character, the result stays false.
            if (regexPsw.Match(pwd).Success && confirmPwd == pwd)
            {
                result = true;
            }

            // Called on every change, so validity drops back to false as soon as either field
            // stops qualifying.
            NewPasswordPresenter.Update(result);
        }

        protected void ResetKeypad()
        {
            // Clears both the typed PIN held by KeypadManager and the digits shown on the display.
            KeypadManager.Reset();
            NewPasswordPresenter.Display.Clean();
        }

        protected void ResumeKeypadFromErrorStateIfNeeded()
        {
            if (HasError)
            {
                NewPasswordPresenter.ShowPinKeypad();
                HasError = false;
                // The CTA is refreshed because CanExecuteKeypadCta depends on HasError, which just
                // changed.
                NewPasswordPresenter.Cta.Update(CanExecuteKeypadCta());
            }
        }

        /// <summary>
        /// Returns null when there are no customer credentials. Otherwise it returns the stored PIN
        /// looked up by customer id.
        /// </summary>
        protected async Task<string> GetCurrentPin()
        {
            if (Store.State.ProfileState.CurrentCustomerCredentials is CustomerCredentials customerCredentials)
            {
                var customerId = customerCredentials.CustomerId;

                return await UtilizerProvider.GetCustomerPin(customerId);
            }

            return null;
        }

        /// <summary>
        /// For example, a typed "1234" has length 4, so the CTA is disabled unless an error is
        /// showing. A null Pin also gives false, because null is never equal to 5.
        /// </summary>
        public bool CanExecuteKeypadCta()
            => HasError ||
               KeypadManager.Pin?.Length == 5;

        public async Task HandleKeypadCtaPressed()
        {
            var catalog = await CatalogProvider.GetLocalCatalog();

            // Captured before ResetKeypad, which clears KeypadManager.Pin.
            var typedPin = KeypadManager.Pin;
            ResetKeypad();

            var currentPin = await GetCurrentPin();

            // With no stored PIN (null or empty), the press only clears the keypad, and HasError
            // is left as it was.
            if (!string.IsNullOrEmpty(currentPin))
            {
                // In the error state the press just dismisses the error, and the typed digits are
                // not compared.
                if (HasError)
                    ResumeKeypadFromErrorStateIfNeeded();
                else if (typedPin != currentPin)
                {
                    // After a wrong PIN the CTA is refreshed while HasError is true, so it stays
                    // enabled for dismissing the error.
                    HasError = true;
                    NewPasswordPresenter.ShowError(catalog.GetString("Pin errato"));
                    NewPasswordPresenter.Cta.Update(CanExecuteKeypadCta());
                }
                else
                    NewPasswordPresenter.ShowPasswordForm();
            }
        }


        public void DidTapOnKey(string key)
        {
            // Any key tap first leaves the error state, so typing resumes on a clean keypad.
            ResumeKeypadFromErrorStateIfNeeded();
        }

        protected async void HandlePinForgotten()
        {
            if (Store.State.ProfileState.CurrentCustomerCredentials is CustomerCredentials customerCredentials)
            {
                var customerId = customerCredentials.CustomerId;

                // The stored PIN is fetched and passed to PinRetriever. Only a true result signs
                // the user out (here without the extra argument used in HandleBackToLogin) and
                // restarts sign-in. Without credentials nothing happens.
                var pin = await UtilizerProvider.GetCustomerPin(customerId);

                var didValidate = await PinRetriever.RetrievePin(pin);
                if (didValidate)
                {
                    await Store.Dispatch("Signout");
                    SigninFlow.HandleSigninFlow();
                }
            }
        }

        protected async void LaunchBiometryIfPossible()
        {
            var canPerformBiometricAuthentication = await BiometricAgent.CanPerformBiometricAuthentication();

            var supportedAuthenticationType = await BiometricAgent.GetSupportedAuthenticationType();

            if (canPerformBiometricAuthentication)
            {
                // Even when the device can authenticate, a customer who has not opted into
                // biometric sign-in gets None, so no prompt is shown.
                if (Store.State.ProfileState.CurrentUtilizer is TalvoTiaCustomer u && !u.ShouldUseBiometricsSignin(CustomerPreferencesProvider))
                    supportedAuthenticationType = BiometricAuthenticationType.None;
            }

            if (supportedAuthenticationType != BiometricAuthenticationType.None)
            {
                // Other utilizer types pass a null email.
                var email = Store.ProfileModule.State.CurrentUtilizer is TalvoTiaCustomer u ? u.Email : null;

                var result = await BiometricAgent.PerformAuthentication(email);

                // A failed or cancelled check leaves the user on the PIN keypad.
                if (result.Authenticated)
                {
                    OnBiometrySuccess();
                }
            }
        }

        protected void OnBiometrySuccess()
        {
            // Biometric success skips the PIN comparison and HasError entirely.
            NewPasswordPresenter.ShowPasswordForm();
        }

        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            // Only a TaggingFormName definition yields a value. Every other definition returns
            // null.
            TagData tagData = null;
            
            if (taggingVariableDefinition is TaggingFormName)
            {
                tagData = new TaggingVariable<string>(taggingVariableDefinition, "modifica password");
            }

            return tagData;
        }
    }
}
