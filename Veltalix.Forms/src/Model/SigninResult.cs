namespace Veltalix.Forms.Model
{
    /// <summary>
    /// What the sign-in page hands back: the authorization code and the PKCE verifier that goes
    /// with it in the token exchange.
    /// </summary>
    public readonly struct SigninResult
    {
        public string AuthorizationCode { get; }

        public string CodeVerifier { get; }

        public SigninResult(string authorizationCode, string codeVerifier)
        {
            AuthorizationCode = authorizationCode;
            CodeVerifier = codeVerifier;
        }
    }
}
