using Autofac;
using Veltalix.Ioc.Core;

namespace Veltalix.Ioc
{
    /// <summary>
    /// A container built with Autofac: the subclass registers its types in BuildInternal, and the
    /// container itself is registered as Container.
    /// </summary>
    public abstract class AutofacContainer : Container
    {
        private IContainer Inner { get; }

        protected AutofacContainer()
        {
            var builder = new ContainerBuilder();
            BuildInternal(builder);
            builder.RegisterInstance(this).As<Container>();
            Inner = builder.Build();
        }

        protected abstract void BuildInternal(ContainerBuilder builder);

        public T Resolve<T>() => Inner.Resolve<T>();
    }
}
