/*
 * Holds fixed URLs that mark the outcomes of a web view flow (confirm, error, cancel, expired
 * token), and an immutable response that pairs a status with the URL navigated to.
 */
namespace Veltalix.Forms
{
    public static class VeltalixWebView
    {
        public static readonly string CONFIRM_URL = "https://confirm";

        public static readonly string ERROR_URL = "https://error";

        public static readonly string CANCEL_URL = "https://cancel";

        public static readonly string TOKEN_EXPIRED_URL = "https://tokenExpired";
    }

    public readonly struct VeltalixWebViewResponse
    {
        public VeltalixWebViewResponseStatus Status { get; }
    
        /// <summary>
        /// Stored as given; no parsing is done here.
        /// </summary>
        public string DestinationUrl { get; }

        public VeltalixWebViewResponse(VeltalixWebViewResponseStatus status, string destinationUrl)
        {
            Status = status;
            DestinationUrl = destinationUrl;
        }
    }
}
