/*
 * Read-only struct that wraps one authorization code string.
 */
namespace Veltalix.Forms.Model
{
    public readonly struct AutoconnectResult
    {
        public string AuthorizationCode { get; }

        public AutoconnectResult(string authorizationCode)
        {
            AuthorizationCode = authorizationCode;
        }
    }
}
