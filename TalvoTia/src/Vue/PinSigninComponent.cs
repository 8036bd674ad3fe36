/*
 * Signs the returning customer in by comparing the PIN typed on a keypad with the PIN stored for
 * the current customer id, and completes with an AutoSigninResult. A match gives Authenticated,
 * and the page can also end it with ShouldUseAlternativeSignin for biometrics or with
 * ShouldChangeUser. A wrong PIN shows an error snackbar and clears the keypad so the user can
 * retry. The forgotten-PIN path signs out and restarts the sign-in flow instead of completing.
 * Initialize decides which biometric option the page offers.
 */
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Xform;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using TalvoTia.Service;
using TalvoTia.Store;
using TalvoTia.Ux;
using VueSharp;

namespace TalvoTia.Vue
{
    public class PinSigninComponent : MainPageComponent<bool, AutoSigninResult>, Taggable
    {
        public PinSigninComponent(TalvoTiaStore TalvoTiaStore, BiometricAgent biometricAgent, CatalogProvider catalogProvider, Router router, CustomerPreferencesProvider customerPreferencesProvider, PinRetriever pinRetriever, SigninFlow signinFlow, UtilizerProvider utilizerProvider)
        {
            UtilizerProvider = utilizerProvider;
            Store = TalvoTiaStore;
            Router = router;
            BiometricAgent = biometricAgent;
            CustomerPreferencesProvider = customerPreferencesProvider;
            CatalogProvider = catalogProvider;
            PinRetriever = pinRetriever;
            SigninFlow = signinFlow;
        }

        private TalvoTiaStore Store { get; }
        private Router Router { get; }
        private BiometricAgent BiometricAgent { get; }
        private CustomerPreferencesProvider CustomerPreferencesProvider { get; }
        private CatalogProvider CatalogProvider { get; }
        private PinRetriever PinRetriever { get; }

        private KeypadManager KeypadManager { get; set; }

        private SigninFlow SigninFlow { get; }

        private UtilizerProvider UtilizerProvider { get; }

        private PinSigninPage PinSigninPage => Presenter as PinSigninPage;

        protected override Task Configure(bool state)
        {
            PinSigninPage.Configure(HandleBiometricsSignin, HandlePinForgotten,HandleChangeUser);
            // The manager calls HandleSignin from the keypad button, which CanExecuteKeypadCta
            // enables.
            KeypadManager = new KeypadManager(KeypadManager.KeypadType.Pin, PinSigninPage.Keypad, PinSigninPage.Display, PinSigninPage.Cta, HandleSignin, CanExecuteKeypadCta);
            KeypadManager.Configure();

            return Task.CompletedTask;
        }

        protected override Presenter CreatePresenter()
        {
            return new PinSigninPage();
        }

        protected override async Task Initialize(bool state)
        {
            KeypadManager?.Reset();
            var canPerformBiometricAuthentication = await BiometricAgent.CanPerformBiometricAuthentication();
            var supportedAuthType = await BiometricAgent.GetSupportedAuthenticationType();
            var customer = Store.State.ProfileState.CurrentUtilizer as TalvoTiaCustomer?;
            // Biometrics are switched off only when the device supports them but the customer's
            // preferences say not to use them; otherwise the type reported by the agent is passed
            // on unchanged.
            if (canPerformBiometricAuthentication
                && customer != null
                && !customer.Value.ShouldUseBiometricsSignin(CustomerPreferencesProvider))
            {
                supportedAuthType = BiometricAuthenticationType.None;
            }

            // The display customer is null when the current utilizer is not a TalvoTiaCustomer.
            var customerDisplay = (Store.State.ProfileState.CurrentUtilizer as TalvoTiaCustomer?)?.ToDisplayCustomer();
            PinSigninPage.Initialize(supportedAuthType, customerDisplay);
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Taken off screen by a sign-out (PIN recovery): the sign-in that waits here is over and
        /// gets no result, since a new one starts.
        /// </summary>
        public override void Unpresent()
        {
        }

        public bool CanExecuteKeypadCta()
        {
            var pin = KeypadManager.Pin;
            // Exactly five characters enable the sign-in button, the same length PinSetComponent
            // requires when the PIN is set.
            return pin != null && pin.Length == 5;
        }

        private async Task HandleSignin()
        {
            var currentCustomerCredentials = Store.State.ProfileState.CurrentCustomerCredentials;
            if (currentCustomerCredentials != null)
            {
                // A match completes with Authenticated; without stored credentials a tap does
                // nothing.
                if (await UtilizerProvider.GetCustomerPin(currentCustomerCredentials.Value.CustomerId) == KeypadManager.Pin)
                {
                    CompletionSource.TrySetResult(AutoSigninResult.Authenticated);
                }
                else
                {
                    // On a mismatch the result stays unset, so the same component waits for
                    // another try after the snackbar and the reset.
                    var message = (await CatalogProvider.GetLocalCatalog()).GetString("PIN errato");
                    var configurations = new SnackbarConfiguration(message);
                    await Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(configurations);
                    KeypadManager.Reset();
                }
            }
        }

        /// <summary>
        /// As async void it returns no task, so its caller can neither await it nor observe its
        /// exceptions.
        /// </summary>
        private async void HandlePinForgotten()
        {
            if (this.Store.State.ProfileState.CurrentCustomerCredentials != null)
            {
                await UtilizerProvider.GetCustomerPin(Store.State.ProfileState.CurrentCustomerCredentials.Value.CustomerId);
                // Only a successful PIN retrieval leads on; otherwise the user stays on this page.
                if (await PinRetriever.RetrievePin(null))
                {
                    await Store.Dispatch("Signout", false);
                    // A new sign-in flow starts, and this component is not completed with a
                    // result.
                    SigninFlow.HandleSigninFlow(false);
                }
            }
        }

        private void HandleBiometricsSignin()
        {
            // Ends the PIN sign-in and tells the caller to use the alternative sign-in instead.
            CompletionSource.TrySetResult(AutoSigninResult.ShouldUseAlternativeSignin);
        }

        private Task HandleChangeUser()
        {
            CompletionSource.TrySetResult(AutoSigninResult.ShouldChangeUser);
            
            return Task.CompletedTask;
        }

        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData tagData = null;
            if (taggingVariableDefinition is TaggingPageName)
            {
                // Every page-name request is tagged login_pin; other definitions get null.
                tagData = new TaggingVariable<string>(taggingVariableDefinition, "login_pin");
            }

            return tagData;
        }
    }
}
