/*
 * Page component base that adds no members to PageComponent; only the default constructor.
 */
using Veltalix.Forms.Model.Core;
using Xamarin.Forms;
using VueSharp;

namespace Veltalix.Forms
{
    public abstract class ModalPageComponent<TState, TResult> : PageComponent<TState, TResult>
    {
        protected ModalPageComponent() : base()
        {
        }
    }
}
