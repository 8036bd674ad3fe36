/*
 * Immutable value holding a session's identity, access and refresh tokens and the moment the
 * access token expires; the constructor stores each argument unchanged.
 */
using System;

namespace Veltalix.Model
{
    public readonly struct AutoconnectCredentials
    {
        public string IdToken { get; }

        public string AccessToken { get; }

        public string RefreshToken { get; }

        public DateTimeOffset AccessTokenExpiryDate { get; }

        public AutoconnectCredentials(string idToken, string accessToken, DateTimeOffset accessTokenExpiryDate, string refreshToken)
        {
            IdToken = idToken;
            AccessToken = accessToken;
            AccessTokenExpiryDate = accessTokenExpiryDate;
            RefreshToken = refreshToken;
        }
    }
}
