/*
 * Abstract base that fixes the routable contract to an int state and a bool result, and redeclares
 * every inherited member abstract so each subclass must implement them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VueSharp
{
    public abstract class AComponent : RoutableComponent<int, bool>
    {

        public abstract Presenter Presenter { get; }

        public abstract IList<Subcomponent> Subcomponents { get; }

        public abstract void Dispose();

        public abstract Task<Presenter> Prepare(int state);

        public abstract Task<bool> Present();

        public abstract Task Resume();

        public abstract void Unpresent();

        public abstract void Unpresented();
    }

}
