using System.Threading.Tasks;
using Veltalix.Factory;
using Veltalix.Forms.Service.Core;

namespace TalvoTia.Service
{
    /// <summary>
    /// The production bootstrap: its one step loads the category labels and images. The step is
    /// taken from the container when it runs, since IconographyRemote itself needs a bootstrapper.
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
            await BootstrapActorFactory.CreateActor<IconographyRemote>().Act();
        }
    }
}
