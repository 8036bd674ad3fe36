/*
 * Web view result exposing only its response status.
 */
namespace Veltalix.Forms
{
    public interface VeltalixWebViewResult
    {
        VeltalixWebViewResponseStatus Status { get; }
    }
}
