using System.Threading.Tasks;

namespace Veltalix.Forms.Service
{
    /// <summary>
    /// Tells whether the app runs on a rooted or jailbroken device or was altered.
    /// </summary>
    public interface TamperGuardian
    {
        bool WasTampered();
    }

    /// <summary>
    /// Helps a customer who forgot their PIN; true when the PIN was sent or reset.
    /// </summary>
    public interface PinRetriever
    {
        Task<bool> RetrievePin(string pin);
    }
}
