namespace TalvoTia.Vue
{
    using Veltalix.Forms;

    /// <summary>
    /// Immutable input for the web view components; the constructor takes the source before its
    /// type, opposite to the property order.
    /// </summary>
    public readonly struct TalvoTiaWebViewState : VeltalixWebViewState
    {
        public bool IsAuthenticationRequired { get; }

        public string Token { get; }

        public VeltalixWebViewSourceType WebViewSourceType { get; }

        public string WebViewSource { get; }

        public bool ShouldShowErrorPopup { get; }

        public string TealiumWebViewBridge { get; }

        public string HeaderTitle { get; }

        public TalvoTiaWebViewState(
            bool isAuthenticationRequired, 
            string webViewAccessToken, 
            string webViewSource, 
            VeltalixWebViewSourceType webViewSourceType, 
            bool shouldShowErrorPopup, 
            string tealiumWebViewBridge, 
            string headerTitle)
        {
            this.IsAuthenticationRequired = isAuthenticationRequired;
            // The access token parameter is exposed as Token.
            this.Token = webViewAccessToken;
            this.WebViewSourceType = webViewSourceType;
            this.WebViewSource = webViewSource;
            this.ShouldShowErrorPopup = shouldShowErrorPopup;
            this.TealiumWebViewBridge = tealiumWebViewBridge;
            this.HeaderTitle = headerTitle;
        }
    }
}
