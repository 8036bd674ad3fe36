/*
 * Mutation that passes the given bool to WithComesFromSystemSettings; both true and false are
 * stored, with no comparison to the previous value.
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
    public class SetComesFromSystemSettings : Mutation<TcContextState, bool>
    {
        public TcContextState Apply(TcContextState state, bool comesFromSystemSettings)
        {
            return state.WithComesFromSystemSettings(comesFromSystemSettings);
        }
    }
}
