/*
 * Chooses whether autocomplete searches addresses or retailers.
 */
namespace Veltalix.Forms
{
    public enum AutocompleteSearchType
    {
        AddressSearch,
        RetailerSearch
    }
}
