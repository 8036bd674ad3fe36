/*
 * Abstract subclass of PageComponent that adds no members of its own.
 */
namespace Veltalix.Forms {

    public abstract class MainPageComponent<TState, TResult> : PageComponent<TState, TResult> {
        protected MainPageComponent() { }
    }
}
