using System;

namespace VuexSharp
{
    public interface ActionFactory
    {
        /// <summary>
        /// Returns an instance of the given type, which implements Action&lt;,&gt;.
        /// </summary>
        object CreateAction(Type actionType);
    }
}
