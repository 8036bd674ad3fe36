/*
 * Page component that acts as overlay host by passing on its presenter's overlay container, or
 * null when the presenter is not an OverlayHost.
 */
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Veltalix.Forms.Model.Core;

namespace Veltalix.Forms
{
    public abstract class PageComponent<TState, TResult> : AbstractComponent<TState, TResult>, OverlayHost
    {
        public AbsoluteLayout OverlayContainer => (Presenter as OverlayHost)?.OverlayContainer;
    }
}
