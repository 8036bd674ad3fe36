/*
 * Root state with no data of its own. Each module property reads that module's State on the store
 * at the moment of access.
 */
using MR.Gestures;
using VuexSharp;

namespace TalvoTia.Store
{
    public class TalvoTiaState : RootState
    {
        public TalvoTiaStore TalvoTiaStore { get; }

        public ProfileState ProfileState => TalvoTiaStore.ProfileModule.State;

        public TcContextState TcContextState => TalvoTiaStore.TcContextModule.State;

        public InboxState InboxState => TalvoTiaStore.InboxModule.State;

        public TalvoTiaState(TalvoTiaStore talvoTiaStore)
        {
            TalvoTiaStore = talvoTiaStore;
        }
    }
}
