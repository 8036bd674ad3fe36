/*
 * Read-only struct holding the API root and client credentials for configuration requests, with
 * the access token read through a getter.
 */
using System;

namespace Veltalix.Forms.Model
{
    public readonly struct AuthenticatedCallContext
    {
        public string ApiRoot { get; }

        public string ClientId { get; }

        public string ClientSecret { get; }

        private Func<string> AccessTokenGetter { get; }

        /// <summary>
        /// Calls the getter on every read, so a token replaced between requests is picked up
        /// without rebuilding the context.
        /// </summary>
        public string AccessToken => this.AccessTokenGetter();

        public AuthenticatedCallContext(string apiRoot, string clientId, string clientSecret, Func<string> getAccessToken)
        {
            this.ApiRoot = apiRoot;
            this.ClientId = clientId;
            this.ClientSecret = clientSecret;
            this.AccessTokenGetter = getAccessToken;
        }
    }
}
