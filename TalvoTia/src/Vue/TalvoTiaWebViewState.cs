/*
 * Immutable settings for opening a web view: whether authentication is needed, the access token,
 * the source and its type, the error-popup choice, a bridge parameter and the header title.
 */
namespace TalvoTia.Vue
{
    using Veltalix.Forms;

    public readonly struct TalvoTiaWebViewState : VeltalixWebViewState
    {
        public bool IsAuthenticationRequired { get; }

        public string Token { get; }

        public VeltalixWebViewSourceType WebViewSourceType { get; }

        public string WebViewSource { get; }

        public bool ShouldShowErrorPopup { get; }

        public string TealiumWebViewBridge { get; }

        public string HeaderTitle { get; }

        /// <summary>
        /// Every parameter is optional, and three are renamed: webViewAccessToken fills Token,
        /// source fills WebViewSource and webViewBridgeParameter fills TealiumWebViewBridge.
        /// default(TalvoTiaWebViewState) has ShouldShowErrorPopup false, unlike the constructor's
        /// default of true.
        /// </summary>
        public TalvoTiaWebViewState(
            bool isAuthenticationRequired = false, 
            string webViewAccessToken = null, 
            string source = null, 
            VeltalixWebViewSourceType webViewSourceType = VeltalixWebViewSourceType.Generic, 
            bool shouldShowErrorPopup = true, 
            string webViewBridgeParameter = null, 
            string headerTitle = null)
        {
            this.IsAuthenticationRequired = isAuthenticationRequired;
            this.Token = webViewAccessToken;
            this.WebViewSourceType = webViewSourceType;
            this.WebViewSource = source;
            this.ShouldShowErrorPopup = shouldShowErrorPopup;
            this.TealiumWebViewBridge = webViewBridgeParameter;
            this.HeaderTitle = headerTitle;
        }
    }
}
