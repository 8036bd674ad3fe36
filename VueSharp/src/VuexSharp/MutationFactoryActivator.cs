using System;

namespace VuexSharp
{
    /// <summary>
    /// Mutations need nothing injected, so each one is created through its parameterless
    /// constructor.
    /// </summary>
    public class MutationFactoryActivator : MutationFactory
    {
        public object CreateMutation(Type mutationType)
        {
            return Activator.CreateInstance(mutationType);
        }
    }
}
