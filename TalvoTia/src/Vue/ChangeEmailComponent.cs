/*
 * Guards an e-mail change behind identity verification: the screen first shows a PIN keypad, and
 * the e-mail form replaces it only after the typed PIN matches the one stored for the current
 * customer or a biometric check succeeds. That check is started when the screen is presented. The
 * KeypadManager built in Configure holds the typed PIN and calls back into CanExecuteKeypadCta,
 * HandleKeypadCtaPressed and DidTapOnKey. HasError is the flag those callbacks share, so the next
 * CTA press or key tap can clear a wrong-PIN message. A successful username change shows a popup
 * whose button signs the user out and restarts sign-in, and a forgotten PIN leads to sign-out as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Core.Extension;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Xform;
using Veltalix.Provider.Core;
using NGettext;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Ux;
using Xamarin.Forms;
using FormsPopup = Veltalix.Forms.PopupConfiguration;
using SigninFlow = TalvoTia.Service.SigninFlow;
using ModelVeltalix = Veltalix.Model;
using Veltalix.Forms.Service;
using Veltalix.Model.Core;

namespace TalvoTia.Vue
{
    public class ChangeEmailComponent : PushableComponent<bool, bool>, Taggable
    {
        TalvoTiaStore Store { get; }
        VueSharp.Router Router { get; }
        CatalogProvider CatalogProvider { get; }
        protected PinRetriever PinRetriever { get; }
        protected BiometricAgent BiometricAgent { get; }
        IdentityProvider IdentityProvider { get; }
        protected CustomerPreferencesProvider CustomerPreferencesProvider { get; }
        SigninFlow SigninFlow { get; }
        UtilizerProvider UtilizerProvider { get; }
        protected KeypadManager KeypadManager { get; set; }
        ChangeEmailPresenter ChangeEmailPresenter => Presenter as ChangeEmailPresenter;
        bool HasError { get; set; }

        public ChangeEmailComponent(TalvoTiaStore store,
                            VueSharp.Router router,
                            CatalogProvider catalogProvider,
                            PinRetriever pinRetriever,
                            BiometricAgent biometricAgent,
                            IdentityProvider identityProvider,
                            CustomerPreferencesProvider customerPreferencesProvider,
                            SigninFlow signinFlow,
                            UtilizerProvider utilizerProvider)
        {
            Store                      = store;
            Router                     = router;
            CatalogProvider            = catalogProvider;
            PinRetriever               = pinRetriever;
            BiometricAgent             = biometricAgent;
            IdentityProvider           = identityProvider;
            CustomerPreferencesProvider= customerPreferencesProvider;
            SigninFlow                 = signinFlow;
            UtilizerProvider           = utilizerProvider;
        }
        protected override Task Configure(bool state)
        {
            ChangeEmailPresenter.Configure(OnEmailTextChanged, HandlePinForgotten, HandleChangeEmail);
            
            // Built from the presenter's keypad, display and CTA and given this component's three
            // callbacks. Configure must run before any keypad method here, since ResetKeypad and
            // CanExecuteKeypadCta dereference KeypadManager without a null check.
            KeypadManager = new KeypadManager(KeypadManager.KeypadType.Pin, ChangeEmailPresenter.Keypad, ChangeEmailPresenter.Display, ChangeEmailPresenter.Cta, HandleKeypadCtaPressed, CanExecuteKeypadCta, DidTapOnKey, 99999m);
            KeypadManager.Configure();

            return base.Configure(state);
        }

        protected override VueSharp.Presenter CreatePresenter()
            => new ChangeEmailPresenter();

        protected override Task Initialize(bool state)
        {
            // The keypad is shown whatever the utilizer type; only a Veltalix Customer has its
            // display data passed to the presenter.
            ChangeEmailPresenter.ShowPinKeypad();

            if(Store.State.ProfileState.CurrentUtilizer is ModelVeltalix.Core.Customer customer)
            {
                var displayCustomer = customer.ToDisplayCustomer();
                
                ChangeEmailPresenter.Initialize(displayCustomer);
                return Task.CompletedTask;
            }
            
            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            // LaunchBiometryIfPossible is async void, so this returns while the biometric prompt
            // may still be pending.
            LaunchBiometryIfPossible();
            return Task.CompletedTask;
        }
        
        public override void PushedAgain()
        { }

        bool ValidateEmailEntry(string email)
        {
            // Empty text is rejected without calling the format check.
            if (email.Length == 0)
                return false;
            
            return email.IsValidEmail();
        }

        public async override void OnBackTapped()
        {
            await Router.PopComponent<ChangeEmailComponent>(true);
            CompletionSource?.TrySetResult(true);
        }

        void OnEmailTextChanged(string text)
        {
            // Runs on every text change, so the presenter's submit state follows the validity of
            // the current text.
            ChangeEmailPresenter.Update(ValidateEmailEntry(text));
        }
        
        async void HandleBackToLogin()
        {
            await Router.PopComponent<ChangeEmailComponent>(true);
            // Bound to the success popup's button: the screen is popped first, then Signout is
            // dispatched with true, then the sign-in flow restarts.
            await Store.Dispatch(nameof(Signout), true);
            SigninFlow.HandleSigninFlow(false);
        }

        /// <summary>
        /// Nothing happens when the current utilizer is not a TalvoTiaCustomer; the user gets no
        /// feedback in that case.
        /// </summary>
        async Task HandleChangeEmail()
        {
            if (Store.State.ProfileState.CurrentUtilizer is TalvoTiaCustomer customer)
            {
                // Sends the customer's Id and the e-mail currently held by the presenter. The
                // catalog is loaded afterwards because both outcomes need localized text.
                var result = await IdentityProvider.ChangeUsername(customer.Id, ChangeEmailPresenter.Email);
                var catalog = await CatalogProvider.GetLocalCatalog();

                // Any status other than Success goes to the error snackbar, not only one
                // particular failure.
                if (result.CallStatus == CallStatus.Success)
                {
                    // The popup cannot be closed by tapping outside it, and its only button runs
                    // HandleBackToLogin. The tagging info names the page and section for this
                    // outcome.
                    var config = new FormsPopup
                    {
                        TopImageName = FormsPopup.SuccessImageName,
                        Title = catalog.GetString("Email modificata con successo"),
                        Text = catalog.GetString("Utilizza il nuovo indirizzo email per accedere all’app"),
                        IsUnclosableTappingOutside = true,
                        ButtonsOrientation = PopupButtonsOrientation.Vertical,
                        PopupTaggingInfo = new PopupTaggingInfo
                        {
                            PageName = "modifica mail>successo",
                            PageSection = "account"
                        },
                        ButtonsConfigurations = new List<PopupButtonConfiguration>
                        {
                            new PopupButtonConfiguration
                            {
                                Title = catalog.GetString("Accedi").ToUpper(),
                                Command = new Command(HandleBackToLogin),
                                Type = PopupButtonType.Button,
                                Style = "PrimaryCtaRounded"
                            }
                        }
                    };
                    
                    await Router.PresentComponent<TalvoTiaPopupComponent, FormsPopup, PopupShowAgainCriteria>(config);
                }
                else
                {
                    var message = catalog.GetString("Cambio email non riuscito");
                    var config = new SnackbarConfiguration(message);

                    await Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(config);
                }
            }
        }

        protected void ResetKeypad()
        {
            // Clears both the manager's typed PIN and the display, so callers must read
            // KeypadManager.Pin before calling this.
            KeypadManager.Reset();
            ChangeEmailPresenter.Display.Clean();
        }

        protected void ResumeKeypadFromErrorStateIfNeeded()
        {
            // Does nothing unless an error is showing, so key taps in the normal state leave the
            // keypad untouched.
            if (HasError == false)
                return;
            
            ChangeEmailPresenter.ShowPinKeypad();
            HasError = false;
            // The CTA is refreshed after HasError is cleared, because CanExecuteKeypadCta then
            // depends on the PIN length again.
            ChangeEmailPresenter.Cta.Update(CanExecuteKeypadCta());
        }

        protected async Task<string> GetCurrentPin()
        {
            if (Store.State.ProfileState.CurrentCustomerCredentials is ModelVeltalix.CustomerCredentials credentials)
            {
                var currentCustomerId = credentials.CustomerId;
                // Returns null when there are no customer credentials; HandleKeypadCtaPressed then
                // ignores the press.
                return await UtilizerProvider.GetCustomerPin(currentCustomerId);
            }

            return null;
        }
        
        public bool CanExecuteKeypadCta()
        {
            // While an error is shown the CTA stays enabled so that one press can dismiss the
            // error. Otherwise it needs exactly five characters: "1234" gives false and "12345"
            // gives true.
            if (HasError)
                return true;
            
            var pin = KeypadManager.Pin;
            return pin != null && pin.Length == 5;
        }

        public async Task HandleKeypadCtaPressed()
        {
            var catalog = await CatalogProvider.GetLocalCatalog();
            // The typed PIN must be captured here, before ResetKeypad clears it.
            var typedPin = KeypadManager.Pin;
            
            ResetKeypad();
            
            var savedPin = await GetCurrentPin();

            // Without a saved PIN the press has no effect.
            if ( ! string.IsNullOrEmpty(savedPin))
            {
                // A press while the error is showing only restores the keypad and never checks a
                // PIN. For example, a wrong PIN sets HasError and keeps the CTA enabled; the next
                // press lands here and resumes.
                if (HasError)
                {
                    ResumeKeypadFromErrorStateIfNeeded();
                    return;
                }

                if (typedPin != savedPin)
                {
                    // HasError is set before the CTA update, so CanExecuteKeypadCta returns true
                    // and the CTA stays usable for dismissing the error.
                    HasError = true;
                    ChangeEmailPresenter.ShowError(catalog.GetString("Pin errato"));
                    ChangeEmailPresenter.Cta.Update(CanExecuteKeypadCta());
                }
                else
                {
                    ChangeEmailPresenter.ShowEmailForm();
                }
            }
        }
        
        public void DidTapOnKey(string key)
        {
            // Any key tap after an error also clears it, so the user can type a new PIN without
            // pressing the CTA first.
            ResumeKeypadFromErrorStateIfNeeded();
        }

        protected async void HandlePinForgotten()
        {
            if (Store.State.ProfileState.CurrentCustomerCredentials is ModelVeltalix.CustomerCredentials credentials)
            {
                var customerPin = await UtilizerProvider.GetCustomerPin(credentials.CustomerId);
                // The stored PIN is passed to the retriever. Only a successful retrieval signs
                // out, with false, and restarts sign-in; otherwise nothing else happens.
                var retrieved = await PinRetriever.RetrievePin(customerPin);
                if (retrieved)
                {
                    await Store.Dispatch(nameof(Signout), false);
                    SigninFlow.HandleSigninFlow(false);
                }
            }
        }

        protected async void LaunchBiometryIfPossible()
        {
            // Both values are awaited before anything is decided. The preference check runs only
            // when the device can authenticate, and a customer who should not use biometric
            // sign-in has the type forced to None. If the device cannot authenticate, the type
            // stays as the agent returned it.
            var canPerformBiometricAuthentication = await BiometricAgent.CanPerformBiometricAuthentication();
            var authenticationType = await BiometricAgent.GetSupportedAuthenticationType();

            if (canPerformBiometricAuthentication)
            {
                if (Store.State.ProfileState.CurrentUtilizer is TalvoTiaCustomer customer)
                {
                    if ( ! customer.ShouldUseBiometricsSignin(CustomerPreferencesProvider))
                        authenticationType = BiometricAuthenticationType.None;
                }
            }

            // Only None skips the prompt.
            if (authenticationType != BiometricAuthenticationType.None)
            {
                // The customer's e-mail goes to the biometric agent; it is null for non-TalvoTia
                // utilizers.
                var email = Store.ProfileModule.State.CurrentUtilizer is TalvoTiaCustomer customer
                                ? customer.Email
                                : null;
                
                var result = await BiometricAgent.PerformAuthentication(email);

                // Any result that is not Authenticated leaves the PIN keypad as the way to
                // continue.
                if (result.Authenticated)
                    OnBiometrySuccess();
            }
        }

        protected void OnBiometrySuccess()
        {
            // This has the same outcome as a correct PIN: the e-mail form replaces the keypad.
            ChangeEmailPresenter.ShowEmailForm();
        }
        
        /// <summary>
        /// Only the form-name variable gets a value, a fixed screen name; other definitions return
        /// null.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData tagData = null;
            
            if(taggingVariableDefinition is TaggingFormName)
                tagData = new TaggingVariable<String>(taggingVariableDefinition, "modifica email");

            return tagData;
        }
    }
}
