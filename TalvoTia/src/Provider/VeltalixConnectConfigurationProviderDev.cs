/*
 * Provides fixed sign-in settings for the Veltalix Connect flow and builds the sign-out address
 * from them. The configuration is created on the first request and cached, so the state and nonce
 * GUIDs and the branding locale stay fixed for the lifetime of this instance. GetSignoutUri reads
 * the id token from the profile state and gets the root and redirect URLs from
 * GetVeltalixConnectConfiguration. The autoconnect members are not supported.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Provider.Core;
using TalvoTia.Store;
using Flurl;

namespace TalvoTia.Provider
{
    public class VeltalixConnectConfigurationProviderDev : VeltalixConnectConfigurationProvider
    {
        private LocaleProvider LocaleProvider { get; }

        private VeltalixConnectConfiguration? VeltalixConnectConfiguration { get; set; }
        private TalvoTiaStore Store { get; }

        public VeltalixConnectConfigurationProviderDev(LocaleProvider localeProvider, TalvoTiaStore store)
        {
            LocaleProvider = localeProvider;
            Store = store;
        }


        public async Task<VeltalixConnectConfiguration> GetVeltalixConnectConfiguration()
        {
            // Only the first call builds the value. Later calls return the cached copy, even if
            // the locale has changed since.
            if (!VeltalixConnectConfiguration.HasValue)
            {
                var state = Guid.NewGuid().ToString();
                var nonce = Guid.NewGuid().ToString();

                var locale = await LocaleProvider.GetLocaleName();

                VeltalixConnectConfiguration = new VeltalixConnectConfiguration(
                    RootUrl: "https://sso.sandbox.example/connect",
                    ResponseType: "code",
                    ClientId: "YOUR_CLIENT_ID",
                    Scope: "openid erit-user-profile-api erit-product-management-api erit-store-locator-api offline_access",
                    RedirectUri: "http://nowhere.example/oauth/callback",
                    PostLogoutRedirectUri: "https://sso.sandbox.example/logout",
                    State: state,
                    Nonce: nonce,
                    BrandFilter: "tenant:it-ben it-ben-comp",
                    BrandingLanguage: locale
                );
            }

            return VeltalixConnectConfiguration.Value;
        }


        public async Task<string> GetSignoutUri()
        {
            // The id token is null when no credentials are stored.
            var idToken = Store.State.ProfileState.CurrentCustomerCredentials?.IdToken;

            var veltalixConnectConfiguration = await GetVeltalixConnectConfiguration();

            // RootUrl gets the endsession segment, then the id_token_hint and
            // post_logout_redirect_uri query parameters. The Flurl Url is turned back into a
            // string on return.
            var signoutUri = veltalixConnectConfiguration.RootUrl
                .AppendPathSegment("endsession")
                .SetQueryParam("id_token_hint", idToken)
                .SetQueryParam("post_logout_redirect_uri", veltalixConnectConfiguration.PostLogoutRedirectUri);

            return signoutUri;
        }

        public Task<VeltalixAutoconnectConfiguration> GetVeltalixAutoconnectConfiguration(string targetName)
        {
            throw new System.NotSupportedException();
        }

        public System.Collections.Generic.IEnumerable<AutoconnectTarget> GetAutoconnectTargets()
        {
            throw new System.NotSupportedException();
        }
    }
}
