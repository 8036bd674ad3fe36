/*
 * Lists the four app tabs: home, store, profile and transactions.
 */
namespace TalvoTia.Model
{
    public enum TalvoTiaTabs
    {
        Home,
        Store,
        Profile,
        Transactions
    }
}
