using Veltalix.Forms.Model;
using Veltalix.Forms.Provider;
using TalvoTia.Model;

namespace TalvoTia.Provider
{
    /// <summary>
    /// Binds the shared preferences provider to this app's preferences type. It has no members of
    /// its own.
    /// </summary>
    public class TalvoTiaPreferencesProvider : CustomerPreferencesProviderForms<TalvoTiaCustomerPreferences>
    {
    }   

    /// <summary>
    /// Binds the shared utilizer provider to TalvoTiaCustomer.
    /// </summary>
    public class TalvoTiaUtilizerProvider : UtilizerProviderForms<TalvoTiaCustomer>
    {
    }
}
