/*
 * Drives an embedded web view whose navigations end the component with a typed result. Initialize
 * stores the state and token and builds the start source, and Configure gives the presenter
 * callbacks for when a navigation starts and ends. Each start goes first to the subclass hook,
 * then is matched against the confirm, cancel, error and token-expired URLs, which HandleResult
 * turns into results; other links are opened outside or allowed. CurrentNavigatingStatus, cleared
 * for each navigation and set by HandleResult, lets HandleNavigated skip failure handling for
 * navigations that were already intercepted. Retry and a token refresh reload the page through
 * Reset.
 */
namespace Veltalix.Forms {
    using System;
    using System.Threading.Tasks;
    using Veltalix.Forms.Extensions;
    using Veltalix.Forms.Model;
    using Veltalix.Forms.Provider;
    using Veltalix.Forms.Service.Core;
    using Flurl;
    using VueSharp;
    using Xamarin.Forms;

    public abstract class VeltalixWebViewComponent<TState, TResult>: AbstractComponent<TState, TResult>, VeltalixWebViewComponent<TResult>, Model.Core.OverlayHost
      where TState: VeltalixWebViewState where TResult: VeltalixWebViewResult {

        /// <summary>
        /// Getter-only; the null initializer is replaced once in the constructor.
        /// </summary>
        private OutsideOpener OutsideOpener { get; } = null;
        private VeltalixConnectAuthorizationProvider VeltalixConnectAuthorizationProvider { get; } = null;

        private VeltalixWebViewState InitialState { get; set; }
        /// <summary>
        /// Starts as the state's token and is replaced by a non-empty refreshed token;
        /// InitializeInternal embeds it in Generic sources.
        /// </summary>
        private string CurrentToken { get; set; }
        /// <summary>
        /// Null from the start of a navigation until an intercepted status URL is handled;
        /// HandleNavigated reports failures only while it is still null.
        /// </summary>
        private VeltalixWebViewResponseStatus? CurrentNavigatingStatus { get; set; }

        private VeltalixWebViewPresenter WebViewPresenter => this.Presenter as VeltalixWebViewPresenter;
        /// <summary>
        /// This component seen through its VeltalixWebViewComponent&lt;TResult&gt; interface, used
        /// to reach the public two-argument HandleNavigating.
        /// </summary>
        private VeltalixWebViewComponent<TResult> VeltalixWeb => this;

        /// <summary>
        /// Null when there is no presenter or the presenter does not implement OverlayHost.
        /// </summary>
        public AbsoluteLayout OverlayContainer => (this.Presenter as Model.Core.OverlayHost)?.OverlayContainer;

        public VeltalixWebViewComponent(VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider, OutsideOpener outsideOpener) {
            this.VeltalixConnectAuthorizationProvider = veltalixConnectAuthorizationProvider;
            this.OutsideOpener = outsideOpener;
        }

        /// <summary>
        /// A state that is not a VeltalixWebViewState leaves InitialState null, and later error
        /// handling reads it without a check.
        /// </summary>
        protected override Task Initialize(TState state) {
            var webViewState = state as VeltalixWebViewState;

            if (webViewState != null) {
                this.InitialState = webViewState;

                this.CurrentToken = this.InitialState.Token;

                // Must come after InitialState and CurrentToken are set, because
                // InitializeInternal reads both.
                this.InitializeInternal();
            }

            return Task.CompletedTask;
        }

        protected override Task Configure(TState state) {
            // Without this call the presenter has no callbacks, so no URL is intercepted and no
            // failure is reported; a presenter of another type skips it.
            this.WebViewPresenter?.Configure(
                handleNavigating: this.HandleNavigating,
                handleNavigated: this.HandleNavigated
            );
            
            return Task.CompletedTask;
        }

        protected override Task PresentInternal() {
            return Task.CompletedTask;
        }

        public override void Unpresent() {
            // Completes with default(TResult), not with a status-based result.
            this.SetResult(default);
        }

        /// <summary>
        /// Return a new token to reload with it, or an empty one to leave the page as is; throwing
        /// TokenExpiredException ends with TokenExpired, and any other exception ends with Error.
        /// </summary>
        protected abstract Task<string> RefreshToken();
        /// <summary>
        /// Returning true claims the URL: HandleNavigating returns true at once and the built-in
        /// URL matching is skipped.
        /// </summary>
        protected abstract Task<bool> HandleNavigatingInternal(string destinationUrl);
        /// <summary>
        /// Builds the value that completes the component for Confirm, Cancel, Error and
        /// TokenExpired outcomes.
        /// </summary>
        public abstract TResult MakeResultFromStatus(VeltalixWebViewResponse response);

        /// <summary>
        /// Shown for a failed, cancelled or timed-out navigation when the state asks for popups;
        /// Continue ends with Error, Retry reloads.
        /// </summary>
        protected abstract Task<VeltalixWebViewErrorPopupResult> PresentWebViewErrorPopup(WebNavigationResult navigationResult);
        protected abstract Task<VeltalixWebViewErrorPopupResult> PresentErrorPopup();
        protected abstract Task<VeltalixWebViewErrorPopupResult> PresentRefreshTokenErrorPopup();

        /// <summary>
        /// Returns true to cancel the navigation. Clearing the status first stops a value left from
        /// an earlier navigation from hiding this navigation's failure.
        /// </summary>
        private async Task<bool> HandleNavigating(string destinationUrl) {
            this.CurrentNavigatingStatus = null;

            var didHandle = await this.HandleNavigatingInternal(destinationUrl);

            if (didHandle) return true;

            var veltalixWeb = VeltalixWeb;

            return await veltalixWeb.HandleNavigating(this.VeltalixConnectAuthorizationProvider, destinationUrl);
        }

        /// <summary>
        /// Declared async void, so the presenter cannot await it; the popup and the result are
        /// handled after the callback has returned.
        /// </summary>
        private async void HandleNavigated(WebNavigationResult navigationResult, string destinationUrl) {
            // Values other than Success, including any value not listed, fall through to the
            // failure handling below.
            switch (navigationResult) {
                case WebNavigationResult.Success:
                    return;

                case WebNavigationResult.Cancel:
                case WebNavigationResult.Failure:
                case WebNavigationResult.Timeout:
                    break;
            }

            // Skipped when HandleResult already recorded a status for this navigation. Example: a
            // cancelled load of the confirm URL has Confirm recorded, so no error popup appears.
            if (this.CurrentNavigatingStatus == null) {
                if (InitialState.ShouldShowErrorPopup) {
                    var result = await this.PresentWebViewErrorPopup(navigationResult);

                    switch (result) {
                        case VeltalixWebViewErrorPopupResult.Continue:
                            var response = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Error, destinationUrl);
                            var errorResult = this.MakeResultFromStatus(response);

                            this.SetResult(errorResult);
                            break;

                        // Retry leaves the component open and reloads the start source; any other
                        // popup result does nothing.
                        case VeltalixWebViewErrorPopupResult.Retry:
                            this.Reset();
                            
                            break;
                    }
                } else {
                    var response = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Error, destinationUrl);
                    var errorResult = this.MakeResultFromStatus(response);

                    this.SetResult(errorResult);
                }
            }
        }

        /// <summary>
        /// Builds the source again from InitialState with the current token and initializes the
        /// presenter with it.
        /// </summary>
        public void Reset() {
            this.InitializeInternal();
        }

        /// <summary>
        /// Does nothing when there is no completion source.
        /// </summary>
        public void SetResult(TResult result) {
            this.CompletionSource?.TrySetResult(result);
        }

        public void Reload() {
            this.WebViewPresenter?.Reload();
        }

        public async Task<bool> HandleNavigating(VeltalixConnectAuthorizationProvider authorizationProvider, string destinationUrl) {
            // Starts as true, so an empty URL and every intercepted status URL cancel the
            // navigation; only the final branch lets it load.
            bool didCancel = true;

            if (string.IsNullOrEmpty(destinationUrl))
                return didCancel;
            else if (destinationUrl.ToLower().StartsWith(VeltalixWebView.CONFIRM_URL.ToLower(), StringComparison.InvariantCulture)) {
                var response = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Confirm, destinationUrl);
                var (ok, result) = await HandleResult(response);

                // A false ok, as after Retry or a token refresh, keeps the component open.
                if (ok) SetResult(result);
            } else if (destinationUrl.ToLower().StartsWith(VeltalixWebView.CANCEL_URL.ToLower(), StringComparison.InvariantCulture)) {
                var response = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Cancel, destinationUrl);
                var (ok, result) = await HandleResult(response);

                if (ok) SetResult(result);
            } else if (destinationUrl.ToLower().StartsWith(VeltalixWebView.ERROR_URL.ToLower(), StringComparison.InvariantCulture)) {
                var response = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Error, destinationUrl);
                var (ok, result) = await HandleResult(response);

                if (ok) SetResult(result);
            } else if (destinationUrl.ToLower().StartsWith(VeltalixWebView.TOKEN_EXPIRED_URL.ToLower(), StringComparison.InvariantCulture)) {
                var response = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.TokenExpired, destinationUrl);
                var (ok, result) = await HandleResult(response);

                if (ok) SetResult(result);
            } else {
                // Links for which MustOpenOutside holds are passed to OutsideOpener and still
                // cancelled in the web view; all other links load normally.
                var url = new Url(destinationUrl);

                if (url.MustOpenOutside()) {
                    OutsideOpener.Open(destinationUrl);
                } else {
                    didCancel = false;
                }
            }

            return didCancel;
        }
       
        public async Task<(bool ok, TResult result)> HandleResult(VeltalixWebViewResponse response) {
            // Set before the popup or refresh is awaited, so a HandleNavigated that runs in the
            // meantime already sees it.
            this.CurrentNavigatingStatus = response.Status;

            TResult result = default;
            // Stays false after Retry, after any other popup result and after a refresh that
            // reloads or returns an empty token, which tells the caller not to complete.
            bool canSetResult = false;

            switch (response.Status) {
                // ok
                case VeltalixWebViewResponseStatus.Confirm:
                case VeltalixWebViewResponseStatus.Cancel:
                    result = this.MakeResultFromStatus(response);
                    canSetResult = true;
                    break;

                case VeltalixWebViewResponseStatus.Error:
                    if (InitialState.ShouldShowErrorPopup) {
                        var errorPopupResult = await PresentErrorPopup();

                        switch (errorPopupResult) {
                            case VeltalixWebViewErrorPopupResult.Continue:
                                var errorResponse = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Error, response.DestinationUrl);
                                result = this.MakeResultFromStatus(errorResponse);
                                canSetResult = true;
                                break;

                            case VeltalixWebViewErrorPopupResult.Retry:
                                Reset();

                                break;
                        }
                    } else {
                        var errorResponse = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Error, response.DestinationUrl);
                        result = this.MakeResultFromStatus(errorResponse);
                        canSetResult = true;
                    }

                    break;

                case VeltalixWebViewResponseStatus.TokenExpired:
                    try {
                        // Example: when RefreshToken returns a new token, it is stored, the page
                        // reloads with it, and ok stays false; an empty string leaves both the
                        // token and the page untouched.
                        var token = await RefreshToken();

                        if (!string.IsNullOrEmpty(token)) {
                            CurrentToken = token;

                            Reset();
                        }
                    }catch(TokenExpiredException) {
                        var expiredResponse = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.TokenExpired, response.DestinationUrl);
                        result = this.MakeResultFromStatus(expiredResponse);
                        canSetResult = true;
                    }
                    catch (Exception) {
                        var errorResponse = new VeltalixWebViewResponse(VeltalixWebViewResponseStatus.Error, response.DestinationUrl);
                        result = this.MakeResultFromStatus(errorResponse);
                        canSetResult = true;
                    }

                    break;
            }

            return (canSetResult, result);
        }

        private void InitializeInternal() {
            // Only Generic sources are built by ComposeWebViewRootUri from the source, the
            // authentication flag, the current token and the bridge; other source types are passed
            // on unchanged.
            var source = InitialState.WebViewSourceType == VeltalixWebViewSourceType.Generic ? InitialState.WebViewSource.ComposeWebViewRootUri(InitialState.IsAuthenticationRequired, CurrentToken, InitialState.TealiumWebViewBridge) : InitialState.WebViewSource;

            WebViewPresenter?.Initialize(InitialState.WebViewSourceType, source);
        }
    }
}
