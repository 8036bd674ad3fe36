/*
 * Loads the home content template asynchronously; the result may be null.
 */
using System.Threading.Tasks;
using TalvoTia.Model;

namespace TalvoTia.Provider.Core
{
    public interface TemplateConfigurationProvider
    {
        Task<HomeContentTemplate?> GetHomeConfiguration();
    }
}
