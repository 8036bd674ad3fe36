/*
 * Gives the app configuration asynchronously, typed as the base Configuration interface.
 */
using System.Threading.Tasks;
using Veltalix.Model.Core;

namespace Veltalix.Provider.Core
{
    public interface ConfigurationProvider
    {
        Task<Configuration> GetAppConfiguration();
    }
}
