using System;
using System.Text;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json.Linq;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Xform;
using Veltalix.Model;

namespace Veltalix.Forms.Provider
{
    /// <summary>
    /// The token endpoint of the sign-in server: exchanges the code of the sign-in page (with its
    /// PKCE verifier) for the customer's credentials, and refreshes them.
    /// </summary>
    public class VeltalixConnectAuthorizationProvider
    {
        private VeltalixConnectConfigurationProvider ConfigurationProvider { get; }

        public VeltalixConnectAuthorizationProvider(VeltalixConnectConfigurationProvider configurationProvider)
        {
            ConfigurationProvider = configurationProvider;
        }

        /// <summary>
        /// The customer id is the subject of the id token.
        /// </summary>
        public async Task<CallResult<CustomerCredentials>> GetCustomerCredentials(string authorizationCode, string codeVerifier)
        {
            try
            {
                var configuration = await ConfigurationProvider.GetVeltalixConnectConfiguration();
                var token = await RequestToken(configuration, new
                {
                    grant_type = "authorization_code",
                    code = authorizationCode,
                    redirect_uri = configuration.RedirectUri,
                    client_id = configuration.ClientId,
                    code_verifier = codeVerifier
                });

                return new CallResult<CustomerCredentials>(CallStatus.Success, token.ToCustomerCredential(GetSubject(token.id_token)).Value);
            }
            catch (Exception exception)
            {
                return new CallResult<CustomerCredentials>(exception.ToCallStatus(), default);
            }
        }

        /// <summary>
        /// New tokens for the same customer. What the answer leaves out (id token, refresh token)
        /// is kept from the old credentials. A refresh token the server refuses ends with
        /// TokenExpired.
        /// </summary>
        public async Task<CallResult<CustomerCredentials>> RefreshCustomerCredentials(CustomerCredentials credentials)
        {
            try
            {
                var configuration = await ConfigurationProvider.GetVeltalixConnectConfiguration();
                var token = await RequestToken(configuration, new
                {
                    grant_type = "refresh_token",
                    refresh_token = credentials.RefreshToken,
                    client_id = configuration.ClientId
                });

                token.id_token ??= credentials.IdToken;
                token.refresh_token ??= credentials.RefreshToken;

                var refreshed = token.ToCustomerCredential(credentials.CustomerId).Value.WithWebViewToken(credentials.WebViewToken);

                return new CallResult<CustomerCredentials>(CallStatus.Success, refreshed);
            }
            catch (FlurlHttpException exception) when (exception.StatusCode == 400 || exception.StatusCode == 401)
            {
                return new CallResult<CustomerCredentials>(CallStatus.TokenExpired, default);
            }
            catch (Exception exception)
            {
                return new CallResult<CustomerCredentials>(exception.ToCallStatus(), default);
            }
        }

        private static Task<DtoVeltalixConnectToken> RequestToken(VeltalixConnectConfiguration configuration, object form) =>
            configuration.RootUrl.AppendPathSegment("token")
                .PostUrlEncodedAsync(form)
                .ReceiveJson<DtoVeltalixConnectToken>();

        /// <summary>
        /// The "sub" claim of a JWT: its middle part is Base64url-encoded JSON.
        /// </summary>
        private static string GetSubject(string idToken)
        {
            var payload = idToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');

            return (string)JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)))["sub"];
        }
    }
}
