/*
 * Helpers that add the header set used against the API to a Flurl URL, with or without a bearer
 * token.
 */
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Flurl.Http;

namespace Veltalix.Forms.Extensions
{
    public static class FlurlExtensions
    {
        public static IFlurlRequest WithAuthenticatedHeaders(this Flurl.Url url, ApiProvider apiProvider)
        {
            return url.WithOAuthBearerToken(apiProvider.AccessToken).WithHeader("x-client-id", apiProvider.ClientId).WithHeader("x-client-secret", apiProvider.ClientSecret).WithHeader("Accept", "*/*");
        }

        /// <summary>
        /// Adds the same headers as WithAuthenticatedHeaders except the bearer token.
        /// </summary>
        public static IFlurlRequest WithUnauthenticatedHeaders(this Flurl.Url url, ApiProvider apiProvider)
        {
            return url.WithHeader("x-client-id", apiProvider.ClientId).WithHeader("x-client-secret", apiProvider.ClientSecret).WithHeader("Accept", "*/*");
        }
    }
}
