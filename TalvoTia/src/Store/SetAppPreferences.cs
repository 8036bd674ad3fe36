/*
 * Mutation that stores the app preferences committed by LoadAppPreferences and StoreAppPreferences
 * in the context state; a null value is passed on as is.
 */
using Bogus.DataSets;
using Veltalix.Forms.Service.Core;
using MR.Gestures;
using TalvoTia.Provider.Core;
using VuexSharp;
using Xamarin.Forms;
using TalvoTia.Model;

namespace TalvoTia.Store
{
    public class SetAppPreferences : Mutation<TcContextState, TalvoTiaAppPreferences?>
    {
        public TcContextState Apply(TcContextState state, TalvoTiaAppPreferences? preferences)
        {
            state = state.WithAppPreferences(preferences);

            return state;
        }
    }
}
