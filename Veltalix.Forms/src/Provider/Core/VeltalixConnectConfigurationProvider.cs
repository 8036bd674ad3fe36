/*
 * Builds the sign-in server's authorize address from a configuration that implementers supply, and
 * also gives the sign-out address and autoconnect settings for each target. GetVeltalixConnectUri
 * is a default interface method: it awaits GetVeltalixConnectConfiguration once, then adds the
 * authorize segment and each configuration field to RootUrl as a query parameter, followed by the
 * caller's code challenge.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Flurl;
using Veltalix.Forms.Model;

namespace Veltalix.Forms.Provider.Core
{
    public interface VeltalixConnectConfigurationProvider
    {
        Task<VeltalixConnectConfiguration> GetVeltalixConnectConfiguration();

        /// <summary>
        /// The end-session address that signs the customer out of the sign-in server.
        /// </summary>
        Task<string> GetSignoutUri();

        Task<VeltalixAutoconnectConfiguration> GetVeltalixAutoconnectConfiguration(string targetName);

        IEnumerable<AutoconnectTarget> GetAutoconnectTargets();

        /// <summary>
        /// The authorize address of the sign-in page, with the PKCE challenge (S256).
        /// </summary>
        async Task<Url> GetVeltalixConnectUri(string codeChallenge)
        {
            var configuration = await GetVeltalixConnectConfiguration();

            // Flurl's SetQueryParam replaces a parameter of the same name already on RootUrl, and
            // by default leaves out a parameter whose value is null, so unset configuration fields
            // add no empty keys.
            return configuration.RootUrl.AppendPathSegment("authorize")
                .SetQueryParam("response_type", configuration.ResponseType)
                .SetQueryParam("client_id", configuration.ClientId)
                .SetQueryParam("scope", configuration.Scope)
                .SetQueryParam("redirect_uri", configuration.RedirectUri)
                .SetQueryParam("state", configuration.State)
                .SetQueryParam("nonce", configuration.Nonce)
                .SetQueryParam("acr_values", configuration.BrandFilter)
                .SetQueryParam("ui_locales", configuration.BrandingLanguage)
                .SetQueryParam("code_challenge", codeChallenge)
                .SetQueryParam("code_challenge_method", "S256");
        }
    }
}
