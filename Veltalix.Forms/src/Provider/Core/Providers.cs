using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using VueSharp;
using Xamarin.Essentials;

namespace Veltalix.Forms.Provider.Core
{
    /// <summary>
    /// The device's app tracking permission.
    /// </summary>
    public interface PermissionProvider
    {
        Task<PermissionStatus> CheckTrackingPermission();

        Task<PermissionStatus> RequestTrackingPermission();
    }

    public interface BannerProvider
    {
        /// <summary>
        /// The banners to show on the component's page.
        /// </summary>
        Task<CallResult<IEnumerable<Banner>>> GetBanners(Component component);
    }

    /// <summary>
    /// The customer's inbox of the messaging service.
    /// </summary>
    public interface InboxProvider
    {
        Task<IEnumerable<InboxItem>> GetInboxContent();

        Task MarkInboxItemAsRead(InboxItem inboxItem);

        Task TriggerEvent(string eventName);
    }
}
