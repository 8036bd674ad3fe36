/*
 * Shows web content in a pushable screen built on the base web view component, adding this app's
 * presenter, error popups and token refresh. Configure hands the presenter a close callback before
 * base configuration; Initialize sets the header title after base initialization. The three error
 * hooks each build the same localized failure popup through the router and return its result.
 * Token refresh goes through the store and, on credential failures, signs the user out and
 * restarts sign-in.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Service.Core;
using Veltalix.Provider.Core;
using NGettext;
using TalvoTia.Service;
using TalvoTia.Store;
using TalvoTia.Ux;
using VueSharp;
using Xamarin.Forms;

namespace TalvoTia.Vue {
    /// <summary>
    /// Holds only a status. The implicit parameterless constructor leaves Status at the enum's
    /// default value, which is the form HandleClose uses.
    /// </summary>
    public readonly struct TalvoTiaWebViewResult : VeltalixWebViewResult {
        public VeltalixWebViewResponseStatus Status { get; }
    
        public TalvoTiaWebViewResult(VeltalixWebViewResponseStatus status) {
            this.Status = status;
        }
    }
    public class TalvoTiaWebViewPushableComponent : VeltalixWebViewPushableComponent<TalvoTiaWebViewState, TalvoTiaWebViewResult> {
        CatalogProvider CatalogProvider { get; }
        Router Router { get; }
        TalvoTiaStore Store { get; }
        SigninFlow SigninFlow { get; }
        /// <summary>
        /// Null when the base presenter is of another type; every use goes through ?., so those
        /// calls then do nothing.
        /// </summary>
        TalvoTiaWebViewPushablePresenter TalvoTiaPresenter => this.Presenter as TalvoTiaWebViewPushablePresenter;
    
        /// <summary>
        /// Only the authorization provider and the outside opener go to the base constructor; the
        /// other dependencies are kept here.
        /// </summary>
        public TalvoTiaWebViewPushableComponent(Router router, CatalogProvider catalogProvider, TalvoTiaStore store, SigninFlow signinFlow, VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider, OutsideOpener outsideOpener) : base(veltalixConnectAuthorizationProvider, outsideOpener) {
            this.CatalogProvider = catalogProvider;
            this.Router = router;
            this.Store = store;
            this.SigninFlow = signinFlow;
        }
        
        /// <summary>
        /// The response status is copied straight into the result; nothing else from the response
        /// is kept.
        /// </summary>
        public override TalvoTiaWebViewResult MakeResultFromStatus(VeltalixWebViewResponse response) {
            return new TalvoTiaWebViewResult(response.Status);
        }
    
        /// <summary>
        /// The close callback is given to the presenter before the base configuration runs.
        /// </summary>
        protected override async Task Configure(TalvoTiaWebViewState state) {
            this.TalvoTiaPresenter?.Configure(this.HandleClose);
            await base.Configure(state);
        }
        
        protected override async Task Initialize(TalvoTiaWebViewState state) {
            await base.Initialize(state);
            // The header title is applied only after base initialization has completed.
            this.TalvoTiaPresenter?.Update(state.HeaderTitle);
        }
    
        protected override Presenter CreatePresenter() {
            return new TalvoTiaWebViewPushablePresenter();
        }
    
        protected override async Task<VeltalixWebViewErrorPopupResult> PresentErrorPopup() {
            var localCatalog = await CatalogProvider.GetLocalCatalog();
            var title = localCatalog.GetString("Qualcosa non ha funzionato");
            // The retry label is passed as cancelTitle and the cancel label as dismissTitle, both
            // upper-cased after catalog lookup.
            var cancelTitle = localCatalog.GetString("Riprova").ToUpper();
            var dismissTitle = localCatalog.GetString("Annulla").ToUpper();
            var message = localCatalog.GetString("Non è stato possibile recuperare il contenuto richiesto.");
            var config = new VeltalixPopupConfiguration(
                hasIcon: true,
                iconKey: "icon_popup_failure",
                title: title,
                hasCancel: true,
                cancelTitle: cancelTitle,
                dismissTitle: dismissTitle,
                message: message,
                hasDismiss: true
            );
            // Whatever the popup component produces is returned to the caller as is.
            return await this.Router.PresentComponent<TalvoTiaWebViewErrorPopupComponent, VeltalixPopupConfiguration, VeltalixWebViewErrorPopupResult>(config);
        }
        
        /// <summary>
        /// Builds the same popup, with the same strings and icon, as PresentErrorPopup.
        /// </summary>
        protected override async Task<VeltalixWebViewErrorPopupResult> PresentRefreshTokenErrorPopup() {
            var localCatalog = await CatalogProvider.GetLocalCatalog();
            var title = localCatalog.GetString("Qualcosa non ha funzionato");
            var cancelTitle = localCatalog.GetString("Riprova").ToUpper();
            var dismissTitle = localCatalog.GetString("Annulla").ToUpper();
            var message = localCatalog.GetString("Non è stato possibile recuperare il contenuto richiesto.");
            var config = new VeltalixPopupConfiguration(
                hasIcon: true,
                iconKey: "icon_popup_failure",
                title: title,
                hasCancel: true,
                cancelTitle: cancelTitle,
                dismissTitle: dismissTitle,
                message: message,
                hasDismiss: true
            );
            return await this.Router.PresentComponent<TalvoTiaWebViewErrorPopupComponent, VeltalixPopupConfiguration, VeltalixWebViewErrorPopupResult>(config);
        }
    
        /// <summary>
        /// The navigation result is not used; the popup matches the other two error hooks.
        /// </summary>
        protected override async Task<VeltalixWebViewErrorPopupResult> PresentWebViewErrorPopup(WebNavigationResult navigationResult) {
            var localCatalog = await CatalogProvider.GetLocalCatalog();
            var title = localCatalog.GetString("Qualcosa non ha funzionato");
            var cancelTitle = localCatalog.GetString("Riprova").ToUpper();
            var dismissTitle = localCatalog.GetString("Annulla").ToUpper();
            var message = localCatalog.GetString("Non è stato possibile recuperare il contenuto richiesto.");
            var config = new VeltalixPopupConfiguration(
                hasIcon: true,
                iconKey: "icon_popup_failure",
                title: title,
                hasCancel: true,
                cancelTitle: cancelTitle,
                dismissTitle: dismissTitle,
                message: message,
                hasDismiss: true
            );
            return await this.Router.PresentComponent<TalvoTiaWebViewErrorPopupComponent, VeltalixPopupConfiguration, VeltalixWebViewErrorPopupResult>(config);
        }
    
        /// <summary>
        /// After dispatching UpdateLocalCustomer, the token is read from the current customer
        /// credentials. On an unknown-credentials or expired-token exception it dispatches Signout
        /// with true, starts the sign-in flow with false and returns null; any other exception is
        /// thrown again.
        /// </summary>
        protected override async Task<string> RefreshToken() {
            try {
                await this.Store.Dispatch("UpdateLocalCustomer");
                return this.Store.ProfileModule.State.CurrentCustomerCredentials.Value.WebViewToken;
            } catch(UnknownCustomerCredentialsException) {
                await this.Store.Dispatch("Signout", true);
                this.SigninFlow.HandleSigninFlow(false);
            } catch(TokenExpiredException) {
                await this.Store.Dispatch("Signout", true);
                this.SigninFlow.HandleSigninFlow(false);
            } catch (Exception e) {
                throw e;
            }
            return null;
        }
        
        /// <summary>
        /// Returns false for every destination URL without inspecting it.
        /// </summary>
        protected override Task<bool> HandleNavigatingInternal(string destinationUrl) {
            return Task.FromResult(false);
        }
        
        void HandleClose() {
            // TrySetResult leaves an already completed source unchanged, and ?. skips the call
            // when there is no completion source.
            this.CompletionSource?.TrySetResult(new TalvoTiaWebViewResult());
        }
    }
}
