/*
 * Declares a presenter that is also a Xamarin.Forms ILayout and exposes an UpdateVisualState
 * method with no arguments.
 */
using VueSharp;
using Xamarin.Forms;

namespace Veltalix.Forms.Core
{
    public interface TabPresenter : Presenter, ILayout
    {
        void UpdateVisualState();
    }
}
