/*
 * Converts the sign-in redirect URL and the token responses of the connect flow into the app's
 * result and credential types. Token conversions turn the token's relative lifetime into an
 * absolute expiry at the moment of the call.
 */
using System;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Model;
using Veltalix.Model;
using Veltalix.Model.Core;
using Flurl;

namespace Veltalix.Forms.Xform
{
    public static class VeltalixConnectXformExtensions
    {
        public static DtoVeltalixConnectAuthenticationResult ToAuthenticationResult(this string redirectUrl)
        {
            var url = new Url(redirectUrl);
            var queryParams = url.QueryParams;

            string code = null, 
                scope = null, 
                state = null, 
                session_state = null;

            // Only the four known names are kept, matched case-sensitively, and all others are
            // ignored. A repeated name keeps its last value, and an absent one stays null. For the
            // query code=abc&state=xyz, the result has code "abc", state "xyz", and null scope and
            // session_state.
            foreach (var (name, value) in queryParams)
            {
                switch (name)
                {
                    case "code":
                        code = value.ToString();
                        break;
                    case "scope":
                        scope = value.ToString();
                        break;
                    case "state":
                        state = value.ToString();
                        break;
                    case "session_state":
                        session_state = value.ToString();
                        break;
                    default:
                        break;
                }
            }

            return new DtoVeltalixConnectAuthenticationResult(code, scope, state, session_state);
        }

        public static CustomerCredentials? ToCustomerCredential(this DtoVeltalixConnectToken dtoToken, string username)
        {
            // Expiry is counted from the local clock at this call: expires_in 3600 gives one hour
            // after now. Converting long after the token arrived therefore yields an expiry later
            // than the server's.
            var expiration = DateTimeOffset.Now.AddSeconds(dtoToken.expires_in);

            return new CustomerCredentials
            (
                username,
                dtoToken.id_token,
                dtoToken.access_token,
                dtoToken.refresh_token,
                expiration
            );
        }

        public static AutoconnectCredentials ToAutoconnectCredentials(this DtoVeltalixConnectToken dtoToken)
        {
            var expiration = DateTimeOffset.Now.AddSeconds(dtoToken.expires_in);

            // Unlike CustomerCredentials, the refresh token goes last here, after the expiry.
            return new AutoconnectCredentials
            (
                dtoToken.id_token,
                dtoToken.access_token,
                expiration,
                dtoToken.refresh_token
            );
        }
    }
}
