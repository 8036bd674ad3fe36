/*
 * Lists the kinds of action a banner can carry, with None as the default zero value.
 */
namespace Veltalix.Forms.Model
{
    public enum BannerActionType
    {
        None,

        OpenExternalBrowserLink,

        OpenInternalWebViewLink,

        OpenInternalWebViewLocalHtml,

        DeepLink
    }
}
