using System.Threading.Tasks;

namespace Veltalix.Forms.Service.Core
{
    /// <summary>
    /// Loads what the app needs once a customer has signed in.
    /// </summary>
    public interface Bootstrapper
    {
        Task Bootstrap();
    }

    /// <summary>
    /// One step of the bootstrap.
    /// </summary>
    public interface BootstrapActor
    {
        Task Act();
    }
}
