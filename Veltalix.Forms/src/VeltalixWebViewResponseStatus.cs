/*
 * Outcome of a web view response: confirm, cancel, error, or expired token.
 */
namespace Veltalix.Forms
{
    public enum VeltalixWebViewResponseStatus
    {
        Confirm,
        Cancel,
        Error,
        TokenExpired
    }
}
