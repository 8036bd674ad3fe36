using Bogus.DataSets;
using Veltalix.Core.Utils;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Service.Store;
using Veltalix.Forms.Service.Store.Custom;
using Veltalix.Forms.Store;
using Veltalix.Forms.Store.Custom;
using MR.Gestures;
using TalvoTia.Provider.Core;
using TalvoTia.Controller.Core;
using TalvoTia.Controller;
using VuexSharp;
using Xamarin.Forms;
using TalvoTia.Model;

namespace TalvoTia.Store
{
    /// <summary>
    /// Stores the wallet configuration in the context state, replacing any earlier value.
    /// </summary>
    public class SetTalvoTiaConfiguration : Mutation<TcContextState, TalvoTiaConfiguration>
    {
        public TcContextState Apply(TcContextState state, TalvoTiaConfiguration configuration)
        {
            state = state.WithTalvoTiaConfiguration(configuration);

            return state;
        }
    }
}
