using System.Threading.Tasks;

namespace VuexSharp.Core
{
    public interface Module
    {
        void CreateState();

        void DisposeState();

        /// <summary>
        /// Applies the mutation of that name when this module holds it; false when it does not.
        /// </summary>
        bool TryCommit(string mutationName, object payload);

        /// <summary>
        /// Starts the action of that name when this module holds it; false when it does not.
        /// </summary>
        bool TryDispatch(string actionName, object payload, out Task execution);
    }
}
