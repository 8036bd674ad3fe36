/*
 * Choice from the web view error popup: continue or retry.
 */
namespace Veltalix.Forms
{
    public enum VeltalixWebViewErrorPopupResult
    {
        Continue,
        Retry
    }
}
