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
using TalvoTia.Ux;

namespace TalvoTia.Store
{
    /// <summary>
    /// Keeps the most recent filter configuration of the online service in the context state.
    /// </summary>
    public class SetOnlineServiceFilterConfiguration : Mutation<TcContextState, OnlineServiceFilterConfiguration>
    {
        public TcContextState Apply(TcContextState state, OnlineServiceFilterConfiguration filterConfiguration)
        {
            state = state.WithOnlineServiceFilterConfiguration(filterConfiguration);

            return state;
        }
    }
}
