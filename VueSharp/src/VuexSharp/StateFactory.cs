using System;

namespace VuexSharp
{
    public interface StateFactory
    {
        /// <summary>
        /// Returns an instance of the given type, which implements State.
        /// </summary>
        State CreateState(Type stateType);
    }
}
