/*
 * When a web view loader shows: never, always, or only on the root page.
 */
namespace Veltalix.Forms
{
    public enum WebViewLoaderVisibility
    {
        Never,
        Always,
        OnlyRootPage
    }
}
