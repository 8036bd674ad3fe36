using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Model;
using Veltalix.Model.Core;
using Xamarin.Forms;

namespace Veltalix.Forms.Service.Core
{
    /// <summary>
    /// Opens an address outside the app, in the browser or the app that handles it.
    /// </summary>
    public interface OutsideOpener
    {
        void Open(string url);
    }

    /// <summary>
    /// Push notifications of the messaging service.
    /// </summary>
    public interface Pusher
    {
        /// <summary>
        /// Ties the device to the customer, so pushes reach them.
        /// </summary>
        void SyncAlias(Customer customer);

        /// <summary>
        /// Asks for the push permission; true when pushes are enabled.
        /// </summary>
        Task<bool> TryEngage();
    }

    /// <summary>
    /// The in-app survey service.
    /// </summary>
    public interface Surveyor
    {
        void Init(string token);

        void SetCustomParameter(string name, object value);
    }

    /// <summary>
    /// Opens the screen an incoming deep link points to.
    /// </summary>
    public interface Deeplinker
    {
        /// <summary>
        /// True when the link can be routed.
        /// </summary>
        bool Resolve(DeepLink deepLink);
    }

    /// <summary>
    /// Asks the store for a review of the app.
    /// </summary>
    public interface Reviewer
    {
        void RequestReview();
    }

    /// <summary>
    /// Decides when a completed funnel deserves a review request.
    /// </summary>
    public interface ReviewHandler
    {
        void HandleUxFunnel(UxFunnel uxFunnel);
    }

    /// <summary>
    /// The screen insets (notch, home indicator) that content must keep clear of.
    /// </summary>
    public interface SafeAreaInsetsInfo
    {
        Thickness GetSafeAreaInsetsInfo();
    }

    /// <summary>
    /// The system settings page of the app.
    /// </summary>
    public interface SystemAppLevelSettings
    {
        void Open();
    }
}
