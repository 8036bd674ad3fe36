using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Provider.Core;
using TalvoTia.Store;

namespace TalvoTia.Provider
{
    /// <summary>
    /// Base for TalvoTia backend providers; gives subclasses the app store, for example to read the
    /// current customer.
    /// </summary>
    public abstract class TalvoTiaApiProvider : MobileApiProvider
    {
        protected TalvoTiaStore Store { get; }


        public TalvoTiaApiProvider(bool isMocked, Bootstrapper bootstrapper, TalvoTiaStore store, AuthenticatedCall authenticatedCall) : base(isMocked, bootstrapper, authenticatedCall)
        {
            Store = store;
        }

    }

}
