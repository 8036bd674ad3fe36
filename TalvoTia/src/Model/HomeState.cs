/*
 * Carries a single immutable flag saying whether notifications must be opened.
 */
namespace TalvoTia.Model
{
    public readonly struct HomeState
    {
        public bool MustOpenNotifications { get; }

        public HomeState(bool mustOpenNotifications)
        {
            MustOpenNotifications = mustOpenNotifications;
        }
    }
}
