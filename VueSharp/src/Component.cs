/*
 * Contract for a component: it exposes a presenter and its subcomponents, supports resume and
 * unpresent, and is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VueSharp
{
    public interface Component : IDisposable
    {
        Presenter Presenter { get; }
        IList<Subcomponent> Subcomponents { get; }
        Task Resume();
        void Unpresented();
        void Unpresent();
    }

}
