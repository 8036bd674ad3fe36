/*
 * The aliases share values, so Generic and FixedUrl equal Url and RawContent equals Html.
 */
namespace Veltalix.Forms
{
    public enum VeltalixWebViewSourceType
    {
        Url,
        Html,
        Generic = Url,
        FixedUrl = Url,
        RawContent = Html
    }
}
