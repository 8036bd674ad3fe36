/*
 * Disposable child with its own presenter and a settable parent component.
 */
using System;

namespace VueSharp
{
    public interface Subcomponent : IDisposable
    {
        Presenter Presenter { get; }
        Component ParentComponent { get; set; }
    }

}
