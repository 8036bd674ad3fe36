/*
 * Signs the current customer in with device biometrics. It completes with Authenticated on
 * success, or with ShouldUseAlternativeSignin when authentication fails or the user taps the PIN
 * option. Initialize loads the supported biometric type and the customer's display data into the
 * page. PresentInternal runs the biometric check for the stored customer's email. That check and
 * the PIN tap both complete the shared CompletionSource, and whichever happens first decides the
 * result.
 */
using System.Threading.Tasks;
using VueSharp;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Ux;
using Veltalix.Model.Core;

using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Forms.Xform;

namespace TalvoTia.Vue
{
    public class BiometricsSigninComponent : MainPageComponent<bool, AutoSigninResult>, Taggable
    {
        private BiometricAgent BiometricAgent { get; }
        private TalvoTiaStore Store { get; }

        /// <summary>
        /// Set in Initialize. GetTagData reads it to choose the page-name tag.
        /// </summary>
        private BiometricAuthenticationType BiometricAuthenticationType { get; set; }

        private BiometricsSigninPage BiometricsSigninPage => this.Presenter as BiometricsSigninPage;

        public BiometricsSigninComponent(BiometricAgent biometricAgent, TalvoTiaStore store)
        {
            BiometricAgent = biometricAgent;
            Store = store;
        }

        protected override Task Configure(bool state)
        {
            BiometricsSigninPage.Configure(ActOnPinSigninTapped);
            return Task.CompletedTask;
        }

        protected override VueSharp.Presenter CreatePresenter() => new BiometricsSigninPage();

        // This is called every time the Page is presented
        // no properties changes in the store means that the state param have always the same value
        protected override async Task Initialize(bool state)
        {
            BiometricAuthenticationType = await BiometricAgent.GetSupportedAuthenticationType();

            var customer = Store.State.ProfileState.CurrentUtilizer as TalvoTiaCustomer?;
            // With no TalvoTiaCustomer in the store, the page gets a null display customer instead
            // of throwing.
            var displayCustomer = customer != null ? ((Veltalix.Model.Core.Customer)customer.Value).ToDisplayCustomer() : null;

            BiometricsSigninPage.Initialize(BiometricAuthenticationType, displayCustomer);
        }

        protected override async Task PresentInternal()
        {
            var profileState = Store.ProfileModule.State;
            // Becomes null when the current utilizer is not a TalvoTiaCustomer, and is passed to
            // the agent as is.
            string? selectedEmail = (profileState.CurrentUtilizer as TalvoTiaCustomer?)?.Email;
            var result = await BiometricAgent.PerformAuthentication(selectedEmail);

            // Any result that is not authenticated sends the user to the alternative sign-in.
            if (result.Authenticated)
            {
                CompletionSource.TrySetResult(AutoSigninResult.Authenticated);
            }
            else
            {
                CompletionSource.TrySetResult(AutoSigninResult.ShouldUseAlternativeSignin);
            }
        }

        /// <summary>
        /// The user can tap this while the biometric check is still pending. In that case it
        /// completes first, and the later outcome of the check is ignored.
        /// </summary>
        private void ActOnPinSigninTapped()
        {
            CompletionSource.TrySetResult(AutoSigninResult.ShouldUseAlternativeSignin);
        }

        /// <summary>
        /// Only a TaggingPageName definition gets a label, picked from the supported biometric
        /// type. Other definitions or types return null.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData tagData = null;

            if (taggingVariableDefinition is TaggingPageName)
            {
                switch (BiometricAuthenticationType)
                {
                    case BiometricAuthenticationType.Fingerprint | BiometricAuthenticationType.Face:
                        tagData = new TaggingVariable<string>(taggingVariableDefinition, "login_face id or touch id");
                        break;

                    case BiometricAuthenticationType.Face:
                        tagData = new TaggingVariable<string>(taggingVariableDefinition, "login_face id");
                        break;

                    case BiometricAuthenticationType.Fingerprint:
                        tagData = new TaggingVariable<string>(taggingVariableDefinition, "login_fingerprint");
                        break;
                }
            }

            return tagData;
        }
    }
}
