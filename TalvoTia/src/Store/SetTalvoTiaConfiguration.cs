/*
 * Mutation that stores the committed TalvoTiaConfiguration in the context state; its payload type
 * is not nullable, so it sets a value but cannot clear one.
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
    public class SetTalvoTiaConfiguration : Mutation<TcContextState, TalvoTiaConfiguration>
    {
        public TcContextState Apply(TcContextState state, TalvoTiaConfiguration configuration)
        {
            state = state.WithTalvoTiaConfiguration(configuration);

            return state;
        }
    }
}
