using System;

namespace Veltalix.Model
{
    /// <summary>
    /// The tokens of a signed-in customer. The expiry applies to the access token.
    /// </summary>
    public readonly struct CustomerCredentials
    {
        public string CustomerId { get; }

        public string IdToken { get; }

        public string AccessToken { get; }

        public string RefreshToken { get; }

        public DateTimeOffset AccessTokenExpiryDate { get; }

        /// <summary>
        /// Handed to web views; it comes with the customer data, not with the tokens.
        /// </summary>
        public string WebViewToken { get; }

        public CustomerCredentials(string customerId, string idToken, string accessToken, string refreshToken, DateTimeOffset accessTokenExpiryDate, string webViewToken = null)
        {
            CustomerId = customerId;
            IdToken = idToken;
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            AccessTokenExpiryDate = accessTokenExpiryDate;
            WebViewToken = webViewToken;
        }

        public CustomerCredentials WithWebViewToken(string webViewToken) =>
            new CustomerCredentials(CustomerId, IdToken, AccessToken, RefreshToken, AccessTokenExpiryDate, webViewToken);
    }
}
