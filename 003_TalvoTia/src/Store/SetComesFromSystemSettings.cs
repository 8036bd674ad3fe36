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
    /// Records whether the user is returning from the system settings screen.
    /// </summary>
    public class SetComesFromSystemSettings : Mutation<TcContextState, bool>
    {
        public TcContextState Apply(TcContextState state, bool comesFromSystemSettings)
        {
            return state.WithComesFromSystemSettings(comesFromSystemSettings);
        }
    }
}
