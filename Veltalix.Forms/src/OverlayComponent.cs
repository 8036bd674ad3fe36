/*
 * Component base whose subclasses must expose a Backdrop view.
 */
using VueSharp;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class OverlayComponent<TState, TResult> : AbstractComponent<TState, TResult>
    {
        public abstract View Backdrop { get; }
    }
}
