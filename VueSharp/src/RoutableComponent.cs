/*
 * Routable component: Prepare takes a typed state and returns a presenter; Present returns a typed
 * result.
 */
using System;
using System.Threading.Tasks;

namespace VueSharp
{
    public interface RoutableComponent<TState, TResult> : Component, IDisposable
    {
        Task<Presenter> Prepare(TState state);
        Task<TResult> Present();
    }

}
