/*
 * Mutation that records the navigation flag for a return from the online service browser.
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
    public class SetComesFromOnlineServiceBrowserUri : Mutation<TcContextState, OnlineServiceNavigationFlag?>
    {
        public TcContextState Apply(TcContextState state, OnlineServiceNavigationFlag? comesFromOnlineServiceBrowserUri)
        {
            var newComesFromOnlineServiceBrowserUri = comesFromOnlineServiceBrowserUri;

            if (comesFromOnlineServiceBrowserUri.HasValue)
            {
                // A flag with both MustUpdateHome and MustUpdateTransaction false carries no work,
                // so it is stored as null. A null payload stays null, and a flag with at least one
                // of them true is kept.
                if (!comesFromOnlineServiceBrowserUri.Value.MustUpdateHome && !comesFromOnlineServiceBrowserUri.Value.MustUpdateTransaction)
                {
                    newComesFromOnlineServiceBrowserUri = null;
                }
            }

            return state.WithComesFromOnlineServiceBrowserUri(newComesFromOnlineServiceBrowserUri);
        }
    }
}
