/*
 * Subcomponent with parameterless, asynchronous Prepare and Present steps that return no result.
 */
using System;
using System.Threading.Tasks;

namespace VueSharp
{
    public interface RoutableSubcomponent : Subcomponent, IDisposable
    {
        Task Prepare();
        Task Present();

    }

}
