using VueSharp;

namespace Veltalix.Forms.Core
{
    /// <summary>
    /// A presenter that is a view placed inside a layout, not a page.
    /// </summary>
    public interface LayoutPresenter : Presenter
    {
    }
}
