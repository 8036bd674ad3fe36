namespace Veltalix.Forms.Dto
{
    /// <summary>
    /// The token endpoint's answer.
    /// </summary>
    public class DtoVeltalixConnectToken
    {
        public string id_token { get; set; }

        public string access_token { get; set; }

        public string refresh_token { get; set; }

        /// <summary>
        /// Seconds from now.
        /// </summary>
        public int expires_in { get; set; }
    }

    /// <summary>
    /// The query of the redirect that ends the sign-in page.
    /// </summary>
    public class DtoVeltalixConnectAuthenticationResult
    {
        public string Code { get; }

        public string Scope { get; }

        public string State { get; }

        public string SessionState { get; }

        public DtoVeltalixConnectAuthenticationResult(string code, string scope, string state, string sessionState)
        {
            Code = code;
            Scope = scope;
            State = state;
            SessionState = sessionState;
        }
    }
}
