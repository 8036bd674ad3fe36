/*
 * Declares a presenter contract that also exposes a Xamarin.Forms AbsoluteLayout through
 * AutoLayout.
 */
using VueSharp;

namespace Veltalix.Forms.Core
{
    public interface AutoConnectPresenter: Presenter
    {
        Xamarin.Forms.AbsoluteLayout AutoLayout { get; }
    }
}
