/*
 * Exposes the configuration held in the store's context state through the ConfigurationProvider
 * interface and returns it as a completed task.
 */
using System.Threading.Tasks;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using TalvoTia.Store;

namespace TalvoTia.Provider
{
    public class ConfigurationProviderFromState : ConfigurationProvider
    {
        private TalvoTiaStore Store { get; }

        public ConfigurationProviderFromState(TalvoTiaStore store)
        {
            Store = store;
        }

        public Task<Configuration> GetAppConfiguration()
        {
            // The value is read at call time, so a configuration replaced in the store shows up on
            // the next call.
            var configuration = Store.State.TcContextState.TalvoTiaConfiguration;

            return Task.FromResult((Configuration)configuration);
        }
    }
}
