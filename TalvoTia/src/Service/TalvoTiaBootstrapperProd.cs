using System.Threading.Tasks;
using Veltalix.Factory;
using Veltalix.Forms.Service.Core;
using TalvoTia.Provider;

namespace TalvoTia.Service
{
    /// <summary>
    /// The production bootstrap: it loads the app configuration into the store, then the category
    /// labels and images. The steps are taken from the container when they run, since the providers
    /// themselves need a bootstrapper.
    /// </summary>
    public class TalvoTiaBootstrapperProd : Bootstrapper
    {
        private BootstrapActorFactory BootstrapActorFactory { get; }

        public TalvoTiaBootstrapperProd(BootstrapActorFactory bootstrapActorFactory)
        {
            BootstrapActorFactory = bootstrapActorFactory;
        }

        public async Task Bootstrap()
        {
            await BootstrapActorFactory.CreateActor<TemplateConfigurationProviderRemote>().Act();
            await BootstrapActorFactory.CreateActor<IconographyRemote>().Act();
        }
    }
}
