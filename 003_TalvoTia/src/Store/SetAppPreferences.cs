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
    /// Stores the app preferences in the context state. A null value clears them.
    /// </summary>
    public class SetAppPreferences : Mutation<TcContextState, TalvoTiaAppPreferences?>
    {
        public TcContextState Apply(TcContextState state, TalvoTiaAppPreferences? preferences)
        {
            state = state.WithAppPreferences(preferences);

            return state;
        }
    }
}
