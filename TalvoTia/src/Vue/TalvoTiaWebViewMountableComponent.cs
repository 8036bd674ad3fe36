/*
 * Embeds a web view that watches navigation for two paths and turns them into Confirm or Cancel
 * responses for HandleResult. Its failures show one shared, localized retry/cancel popup. The
 * constructor passes the authorization provider and outside opener to the base class and keeps the
 * router, catalog provider, store and sign-in flow for the overrides. RefreshToken dispatches a
 * customer update and then reads the web view token from the store, signing out and restarting
 * sign-in on credential errors. Each popup method fetches the local catalog before building its
 * configuration.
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
    using VueSharp;
    using Xamarin.Forms;

    /// <summary>
    /// Embeddable web view with the same popups and token refresh as the modal one, plus completion
    /// when specific pages are reached.
    /// </summary>
    public class TalvoTiaWebViewMountableComponent : VeltalixWebViewMountableComponent<TalvoTiaWebViewState, TalvoTiaWebViewResult>
    {
        /// <summary>
        /// Supplies every popup string; the catalog is fetched again on each popup call rather than
        /// cached here.
        /// </summary>
        private CatalogProvider CatalogProvider { get; }

        /// <summary>
        /// Used to present the error popup component and await the user's choice.
        /// </summary>
        private Router Router { get; }

        /// <summary>
        /// Receives the UpdateLocalCustomer and Signout dispatches and holds the credentials read
        /// after a refresh.
        /// </summary>
        private TalvoTiaStore Store { get; }

        private SigninFlow SigninFlow { get; }

        /// <summary>
        /// The authorization provider and outside opener go only to the base class; the other four
        /// dependencies are stored for the overrides below.
        /// </summary>
        public TalvoTiaWebViewMountableComponent(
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

        public override TalvoTiaWebViewResult MakeResultFromStatus(VeltalixWebViewResponse response)
        {
            // Only the status is carried into the result; the URL held by the response is not
            // kept.
            return new TalvoTiaWebViewResult(response.Status);
        }

        protected override async Task<VeltalixWebViewErrorPopupResult> PresentErrorPopup()
        {
            // The catalog fetch is awaited first, so if it fails, no popup is shown.
            var catalog = await this.CatalogProvider.GetLocalCatalog();
            var title = catalog.GetString("Qualcosa non ha funzionato");
            // Labels are uppercased after translation, so a catalog returning "Riprova" unchanged
            // yields "RIPROVA".
            var confirm = catalog.GetString("Riprova").ToUpper();
            var cancel = catalog.GetString("Annulla").ToUpper();
            var message = catalog.GetString("Non è stato possibile recuperare il contenuto richiesto.");

            // Positional arguments set the failure icon, title and message, and enable both the
            // retry and cancel buttons with their labels; the remaining booleans and nulls are
            // fixed values.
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

            // The popup's result is returned unchanged, so the caller decides between retry and
            // cancel.
            return await this.Router.PresentComponent<TalvoTiaWebViewErrorPopupComponent, VeltalixPopupConfiguration, VeltalixWebViewErrorPopupResult>(config);
        }

        /// <summary>
        /// Same configuration as PresentErrorPopup, so a token refresh failure looks no different
        /// to the user.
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
        /// navigationResult is not read; the popup text is the same whatever navigation failed.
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
        /// Same refresh rules as the modal component: sign out and return null on unknown or
        /// expired credentials.
        /// </summary>
        protected override async Task<string> RefreshToken()
        {
            try
            {
                // Awaited so that the credentials read on the next line reflect the update.
                await this.Store.Dispatch("UpdateLocalCustomer");
                // Any exception other than the two credential ones, whether from the dispatch or
                // this read, leaves through the general catch below.
                return this.Store.ProfileModule.State.CurrentCustomerCredentials.Value.WebViewToken;
            }
            catch (UnknownCustomerCredentialsException)
            {
                // Sign-out is awaited before sign-in starts, so the flow begins from a signed-out
                // store.
                await this.Store.Dispatch("Signout", true);
                this.SigninFlow.HandleSigninFlow(false);

                // Null is returned instead of a token once the sign-in flow has been started.
                return null;
            }
            catch (TokenExpiredException)
            {
                await this.Store.Dispatch("Signout", true);
                this.SigninFlow.HandleSigninFlow(false);

                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Intercepts navigation to the profile-completed page (Success) or the logout page (Idle);
        /// returning true marks the navigation as handled here.
        /// </summary>
        protected override async Task<bool> HandleNavigatingInternal(string destinationUrl)
        {
            // Null or empty destinations are not intercepted.
            if (string.IsNullOrEmpty(destinationUrl))
            {
                return false;
            }

            // Matched by substring on a lowercased URL, so any host, query or casing containing
            // this path triggers success.
            var destinationSuccessSubUrl = "/portale-beneficiari/aggiornamento-profilo-completato";
            // Without a leading slash this also matches paths that merely end in "portal/logout",
            // for example ".../myportal/logout".
            var destinationIdleSubUrl = "portal/logout";

            // The success check runs first, so a URL containing both paths completes with Confirm.
            if (destinationUrl.ToLower().Contains(destinationSuccessSubUrl))
            {
                // The response carries the original destinationUrl, not the lowercased copy used
                // for matching.
                var response = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Confirm, destinationUrl);

                var result = await this.HandleResult(response);
                // The result is set only when HandleResult reports it handled, but the navigation
                // is claimed either way.
                if (result.ok)
                {
                    this.SetResult(result.result);
                }

                return true;
            }

            if (destinationUrl.ToLower().Contains(destinationIdleSubUrl))
            {
                var response = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Cancel, destinationUrl);

                var result = await this.HandleResult(response);
                if (result.ok)
                {
                    this.SetResult(result.result);
                }

                return true;
            }

            // Any other URL is left unhandled here.
            return false;
        }
    }
}
