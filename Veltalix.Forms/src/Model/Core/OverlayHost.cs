using Xamarin.Forms;

namespace Veltalix.Forms.Model.Core
{
    /// <summary>
    /// A page or component that can show overlays (popups, snackbars, loaders) over itself.
    /// </summary>
    public interface OverlayHost
    {
        AbsoluteLayout OverlayContainer { get; }
    }
}
