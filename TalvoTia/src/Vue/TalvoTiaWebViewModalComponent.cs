/*
 * Adapts the shared web view modal to this app: it supplies the presenter, turns response statuses
 * into TalvoTiaWebViewResult, shows localized error popups and refreshes the web view token
 * through the store. The base class calls these overrides, and Configure links the presenter's
 * close action to HandleClose, which completes the pending result. When a token refresh fails
 * because credentials are unknown or expired, the user is signed out and sent into the sign-in
 * flow, and null is returned as the token.
 */
namespace TalvoTia.Vue
{
    using System;
    using System.Threading.Tasks;
    using Veltalix.Forms;
    using Veltalix.Forms.Core;
    using Veltalix.Forms.Model;
    using Veltalix.Forms.Provider;
    using Veltalix.Forms.Service.Core;
    using Veltalix.Provider.Core;
    using TalvoTia.Service;
    using TalvoTia.Store;
    using TalvoTia.Ux;
    using VueSharp;
    using Xamarin.Forms;

    public class TalvoTiaWebViewModalComponent : VeltalixWebViewModalComponent<TalvoTiaWebViewState, TalvoTiaWebViewResult>
    {
        private CatalogProvider CatalogProvider { get; }

        private Router Router { get; }

        private TalvoTiaStore Store { get; }

        private SigninFlow SigninFlow { get; }

        private TalvoTiaWebViewModalPresenter TalvoTiaPresenter => this.Presenter as TalvoTiaWebViewModalPresenter;

        public TalvoTiaWebViewModalComponent(
            Router router, 
            CatalogProvider catalogProvider, 
            TalvoTiaStore store, 
            SigninFlow signinFlow,
            VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider,
            OutsideOpener outsideOpener) : base(veltalixConnectAuthorizationProvider, outsideOpener)
        {
            this.CatalogProvider = catalogProvider;
            this.Router = router;
            this.Store = store;
            this.SigninFlow = signinFlow;
        }

        /// <summary>
        /// Only the response status is carried into the result.
        /// </summary>
        public override TalvoTiaWebViewResult MakeResultFromStatus(VeltalixWebViewResponse response)
        {
            return new TalvoTiaWebViewResult(response.Status);
        }

        protected override Task Configure(TalvoTiaWebViewState state)
        {
            // Registers HandleClose before base configuration; the null-conditional skips it if
            // the presenter is not a TalvoTiaWebViewModalPresenter.
            this.TalvoTiaPresenter?.Configure(this.HandleClose);
            return base.Configure(state);
        }

        protected override Presenter CreatePresenter()
        {
            return new TalvoTiaWebViewModalPresenter();
        }

        /// <summary>
        /// All three popup overrides build the same configuration: a catalog-translated title and
        /// message, the failure icon, and upper-cased confirm and cancel labels. The popup's answer
        /// goes back to the base class unchanged.
        /// </summary>
        protected override async Task<VeltalixWebViewErrorPopupResult> PresentErrorPopup()
        {
            var catalog = await this.CatalogProvider.GetLocalCatalog();
            var title = catalog.GetString("Qualcosa non ha funzionato");
            var confirm = catalog.GetString("Riprova").ToUpper();
            var cancel = catalog.GetString("Annulla").ToUpper();
            var message = catalog.GetString("Non è stato possibile recuperare il contenuto richiesto.");

            var config = new VeltalixPopupConfiguration(
                true,
                "icon_popup_failure",
                title,
                false,
                null,
                null,
                message,
                true,
                confirm,
                true,
                cancel);

            return await this.Router.PresentComponent<TalvoTiaWebViewErrorPopupComponent, VeltalixPopupConfiguration, VeltalixWebViewErrorPopupResult>(config);
        }

        /// <summary>
        /// Shows the same content as PresentErrorPopup.
        /// </summary>
        protected override async Task<VeltalixWebViewErrorPopupResult> PresentRefreshTokenErrorPopup()
        {
            var catalog = await this.CatalogProvider.GetLocalCatalog();
            var title = catalog.GetString("Qualcosa non ha funzionato");
            var confirm = catalog.GetString("Riprova").ToUpper();
            var cancel = catalog.GetString("Annulla").ToUpper();
            var message = catalog.GetString("Non è stato possibile recuperare il contenuto richiesto.");

            var config = new VeltalixPopupConfiguration(
                true,
                "icon_popup_failure",
                title,
                false,
                null,
                null,
                message,
                true,
                confirm,
                true,
                cancel);

            return await this.Router.PresentComponent<TalvoTiaWebViewErrorPopupComponent, VeltalixPopupConfiguration, VeltalixWebViewErrorPopupResult>(config);
        }

        /// <summary>
        /// navigationResult is not read, so every navigation failure shows the same popup.
        /// </summary>
        protected override async Task<VeltalixWebViewErrorPopupResult> PresentWebViewErrorPopup(WebNavigationResult navigationResult)
        {
            var catalog = await this.CatalogProvider.GetLocalCatalog();
            var title = catalog.GetString("Qualcosa non ha funzionato");
            var confirm = catalog.GetString("Riprova").ToUpper();
            var cancel = catalog.GetString("Annulla").ToUpper();
            var message = catalog.GetString("Non è stato possibile recuperare il contenuto richiesto.");

            var config = new VeltalixPopupConfiguration(
                true,
                "icon_popup_failure",
                title,
                false,
                null,
                null,
                message,
                true,
                confirm,
                true,
                cancel);

            return await this.Router.PresentComponent<TalvoTiaWebViewErrorPopupComponent, VeltalixPopupConfiguration, VeltalixWebViewErrorPopupResult>(config);
        }

        /// <summary>
        /// A refresh reloads the local customer through the store and then returns the WebViewToken
        /// from the updated credentials.
        /// </summary>
        protected override async Task<string> RefreshToken()
        {
            try
            {
                await this.Store.Dispatch("UpdateLocalCustomer");
                // If CurrentCustomerCredentials has no value, .Value throws
                // InvalidOperationException, which falls to the general catch below and is
                // rethrown.
                return this.Store.ProfileModule.State.CurrentCustomerCredentials.Value.WebViewToken;
            }
            catch (UnknownCustomerCredentialsException)
            {
                // Signout is dispatched with true, then sign-in restarts with false; the base
                // class gets null as the token.
                await this.Store.Dispatch("Signout", true);
                this.SigninFlow.HandleSigninFlow(false);

                return null;
            }
            catch (TokenExpiredException)
            {
                // Expired tokens get the same sign-out and sign-in handling as unknown
                // credentials.
                await this.Store.Dispatch("Signout", true);
                this.SigninFlow.HandleSigninFlow(false);

                return null;
            }
            catch (Exception e)
            {
                // Any other failure propagates to the caller.
                throw e;
            }
        }

        protected override Task<bool> HandleNavigatingInternal(string destinationUrl)
        {
            // Returns false for every destination URL without looking at it.
            return Task.FromResult(false);
        }

        private void HandleClose()
        {
            // Completes the pending result with the default TalvoTiaWebViewResult. TrySetResult
            // ignores a second completion, and the null-conditional skips the call when there is
            // no completion source.
            this.CompletionSource?.TrySetResult(default);
        }
    }
}
