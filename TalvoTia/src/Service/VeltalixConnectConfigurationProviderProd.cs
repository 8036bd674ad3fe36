/*
 * Supplies the production OpenID Connect sign-in configuration and builds the sign-out URL. The
 * configuration is built on first request and cached in the instance, so its state, nonce and
 * branding language are fixed for as long as the object lives. GetSignoutUri reuses that
 * configuration and adds the stored ID token and the post-logout redirect. The autoconnect members
 * throw NotSupportedException.
 */
using System;
using Veltalix.Provider.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Flurl;
using System.Threading.Tasks;
using TalvoTia.Store;

namespace TalvoTia.Service
{
	public class VeltalixConnectConfigurationProviderProd : VeltalixConnectConfigurationProvider
	{
        private LocaleProvider LocaleProvider { get; }
        private VeltalixConnectConfiguration? VeltalixConnectConfiguration { get; set; }
        TalvoTiaStore Store { get; }
		public VeltalixConnectConfigurationProviderProd(LocaleProvider localeProvider, TalvoTiaStore store)
		{
            this.LocaleProvider = localeProvider;
            Store = store;
        }

        public async Task<VeltalixConnectConfiguration> GetVeltalixConnectConfiguration() 
        {
            // Cache check: the configuration is built only once per instance.
            if (!VeltalixConnectConfiguration.HasValue) 
            {
                // Random GUID strings are used for the state and nonce. Because the result is
                // cached, every later sign-in reuses the same pair.
                var state = Guid.NewGuid().ToString();
                var nonce = Guid.NewGuid().ToString();

                var lang = await this.LocaleProvider.GetLocaleName();

                VeltalixConnectConfiguration = new VeltalixConnectConfiguration(
                    RootUrl: (Environment.GetEnvironmentVariable("TALVOTIA_SERVER") ?? "https://sso.example") + "/connect",
                    ResponseType: "code",
                    ClientId: "<client-id>",
                    Scope: "openid erit-user-profile-api erit-product-management-api erit-store-locator-api offline_access",
                    RedirectUri: "http://nowhere.example/oauth/callback",
                    PostLogoutRedirectUri: (Environment.GetEnvironmentVariable("TALVOTIA_SERVER") ?? "https://sso.example") + "/logout",
                    State: state,
                    Nonce: nonce,
                    BrandFilter: "tenant:it-ben it-ben-comp",
                    BrandingLanguage: lang);
            }

            return VeltalixConnectConfiguration.Value;
        }

        public async Task<string> GetSignoutUri() 
        {
            // Null when no credentials are stored. Flurl's default NullValueHandling.Remove then
            // leaves id_token_hint out of the URL.
            var idToken = this.Store.State.ProfileState.CurrentCustomerCredentials?.IdToken;

            var veltalixConnectConfiguration = await this.GetVeltalixConnectConfiguration();
            // For example, a root ending in "/connect" becomes
            // ".../connect/endsession?id_token_hint=…&post_logout_redirect_uri=…", with the values
            // URL-encoded by Flurl.
            var fullUrl = veltalixConnectConfiguration.RootUrl.AppendPathSegment("endsession")
                .SetQueryParam("id_token_hint", idToken)
                .SetQueryParam("post_logout_redirect_uri", veltalixConnectConfiguration.PostLogoutRedirectUri)
                .ToString();
            return fullUrl;
        }

        public Task<VeltalixAutoconnectConfiguration> GetVeltalixAutoconnectConfiguration(string targetName)
        {
            // Autoconnect is not available from this provider, and any call throws.
            throw new NotSupportedException();
        }

        public System.Collections.Generic.IEnumerable<AutoconnectTarget> GetAutoconnectTargets()
        {
            throw new NotSupportedException();
        }
    }
}
