namespace Veltalix.Ioc.Core
{
    /// <summary>
    /// The app's dependency container.
    /// </summary>
    public interface Container
    {
        T Resolve<T>();
    }
}
