/*
 * Content-page base for root presenters; UsingSafeArea reports the page's iOS safe-area setting
 * and returns false on every other platform.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public abstract class RootPresenter : ContentPage, VueSharp.Presenter
    {
        AbsoluteLayout MainContent { get; }

        public bool UsingSafeArea()
        {
            if (DeviceInfo.Platform != DevicePlatform.iOS)
            {
                return false;
            }

            return Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UsingSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>());
        }
    }
}
