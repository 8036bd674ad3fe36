/*
 * Read-only web view state: source type and source, authentication flag, token, error popup flag,
 * and bridge string.
 */
namespace Veltalix.Forms
{
    public interface VeltalixWebViewState
    {
        VeltalixWebViewSourceType WebViewSourceType { get; }
        
        string WebViewSource { get; }

        bool IsAuthenticationRequired { get; }
        
        string Token { get; }

        bool ShouldShowErrorPopup { get; }

        string TealiumWebViewBridge { get; }
    }
}
