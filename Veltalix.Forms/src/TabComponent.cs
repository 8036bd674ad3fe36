/*
 * Base for tab content components that finish with a bool; presenting does no extra work itself.
 */
using System.Threading.Tasks;
using VueSharp;

namespace Veltalix.Forms
{
    public abstract class TabComponent<TState> : AbstractComponent<TState, bool>
    {
        protected TabComponent()
        {
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }
    }
}
