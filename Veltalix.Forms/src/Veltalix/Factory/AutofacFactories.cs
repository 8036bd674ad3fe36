using System;
using Autofac;
using Veltalix.Forms.Service.Core;
using VueSharp;
using VuexSharp;

namespace Veltalix.Factory
{
    /// <summary>
    /// Components come from the container, so a component registered as a single instance is the
    /// same object wherever it is asked for.
    /// </summary>
    public class AutofacComponentFactory : ComponentFactory
    {
        private ILifetimeScope Scope { get; }

        public AutofacComponentFactory(ILifetimeScope scope)
        {
            Scope = scope;
        }

        public C CreateComponent<C>() where C : Component => Scope.Resolve<C>();

        public SC CreateSubcomponent<SC>() where SC : Subcomponent => Scope.Resolve<SC>();

        public Component CreateComponent(Type componentType) => (Component)Scope.Resolve(componentType);

        /// <summary>
        /// The name is the type's assembly-qualified name.
        /// </summary>
        public Component CreateComponent(string componentTypeName) => CreateComponent(Type.GetType(componentTypeName, true));

        public void DisposeComponent(Component component) => component.Dispose();
    }

    public class AutofacActionFactory : ActionFactory
    {
        private ILifetimeScope Scope { get; }

        public AutofacActionFactory(ILifetimeScope scope)
        {
            Scope = scope;
        }

        public object CreateAction(Type actionType) => Scope.Resolve(actionType);
    }

    public class AutofacStateFactory : StateFactory
    {
        private ILifetimeScope Scope { get; }

        public AutofacStateFactory(ILifetimeScope scope)
        {
            Scope = scope;
        }

        public State CreateState(Type stateType) => (State)Scope.Resolve(stateType);
    }

    /// <summary>
    /// Gives the bootstrapper its steps from the container.
    /// </summary>
    public class BootstrapActorFactory
    {
        private ILifetimeScope Scope { get; }

        public BootstrapActorFactory(ILifetimeScope scope)
        {
            Scope = scope;
        }

        public T CreateActor<T>() where T : BootstrapActor => Scope.Resolve<T>();
    }
}
