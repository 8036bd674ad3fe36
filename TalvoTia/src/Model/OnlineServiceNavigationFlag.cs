/*
 * Immutable pair of update flags. Each With method returns a new value that replaces one flag and
 * copies the other, so callers must keep the returned value; the original is never modified.
 */
namespace TalvoTia.Model
{
    public readonly struct OnlineServiceNavigationFlag
    {
        #region Values

        public bool MustUpdateHome { get; }
        
        public bool MustUpdateTransaction { get; }

        #endregion

        public OnlineServiceNavigationFlag(bool mustUpdateHome, bool mustUpdateTransaction)
        {
            MustUpdateHome = mustUpdateHome;
            MustUpdateTransaction = mustUpdateTransaction;
        }

        public OnlineServiceNavigationFlag WithMustUpdateHome(bool value)
        {
            return new OnlineServiceNavigationFlag(value, MustUpdateTransaction);
        }

        public OnlineServiceNavigationFlag WithMustUpdateTransaction(bool value)
        {
            return new OnlineServiceNavigationFlag(MustUpdateHome, value);
        }
    }
}
