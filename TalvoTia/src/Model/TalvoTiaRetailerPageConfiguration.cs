using Veltalix.Forms.Core;
using Veltalix.Forms.ViewModel;

namespace TalvoTia.Model
{
    /// <summary>
    /// What the store tab opens on: a store's detail, the online services or the stores list.
    /// </summary>
    public readonly struct TalvoTiaRetailerPageConfiguration : RetailerPageConfiguration
    {
        public DisplayRetailer Retailer { get; }

        public bool MustShowOnlineServices { get; }

        public bool MustShowStores { get; }

        public TalvoTiaRetailerPageConfiguration(DisplayRetailer retailer, bool mustShowOnlineServices, bool mustShowStores = false)
        {
            Retailer = retailer;
            MustShowOnlineServices = mustShowOnlineServices;
            MustShowStores = mustShowStores;
        }
    }
}
