/*
 * Exposes a read-only DisplayRetailer plus two read-only flags, MustShowOnlineServices and
 * MustShowStores, for a page to read.
 */
using Veltalix.Forms.ViewModel;

namespace Veltalix.Forms.Core
{
    public interface RetailerPageConfiguration
    {
        DisplayRetailer Retailer { get; }
        bool MustShowOnlineServices { get; }
        bool MustShowStores { get; }
    }
}
