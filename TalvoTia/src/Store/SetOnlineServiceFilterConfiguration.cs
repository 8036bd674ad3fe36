/*
 * Mutation that hands the committed filter configuration to WithOnlineServiceFilterConfiguration;
 * this code does no merging with the previous configuration and no null check.
 */
using Bogus.DataSets;
using Veltalix.Forms.Service.Core;
using MR.Gestures;
using TalvoTia.Provider.Core;
using VuexSharp;
using Xamarin.Forms;
using TalvoTia.Model;
using TalvoTia.Ux;

namespace TalvoTia.Store
{
    public class SetOnlineServiceFilterConfiguration : Mutation<TcContextState, OnlineServiceFilterConfiguration>
    {
        public TcContextState Apply(TcContextState state, OnlineServiceFilterConfiguration filterConfiguration)
        {
            state = state.WithOnlineServiceFilterConfiguration(filterConfiguration);

            return state;
        }
    }
}
