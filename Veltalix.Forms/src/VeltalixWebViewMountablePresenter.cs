/*
 * Shows a web view page that creates its WebViewPresenter up front in the constructor. The page is
 * padded top and bottom by safe-area insets read from the application resources. Configure and
 * Initialize forward to the presenter, recreating it first if Dispose has cleared it. Setting the
 * presenter raises notifications for it and for OverlayContainer.
 */
using System;
using System.Threading.Tasks;
using VueSharp;
using Veltalix.Forms.Model.Core;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public class VeltalixWebViewMountablePresenter : ContentPage, VeltalixWebViewPresenter, OverlayHost
    {
        private WebViewPresenter webViewPresenter;

        private WebViewPresenter WebViewPresenter
        {
            get => webViewPresenter;
            set
            {
                if (Equals(webViewPresenter, value))
                {
                    return;
                }

                webViewPresenter = value;
                OnPropertyChanged(nameof(OverlayContainer));
                OnPropertyChanged(nameof(WebViewPresenter));
            }
        }

        public AbsoluteLayout OverlayContainer => WebViewPresenter?.OverlayContainer;

        public VeltalixWebViewMountablePresenter()
        {
            // A missing inset key falls back to 0. A present key must hold a double, otherwise the
            // cast throws. Application.Current must be set before this page is constructed.
            var safeAreaInsetTop = Application.Current.Resources.ContainsKey("SafeAreaInsetTop")
                ? (double)Application.Current.Resources["SafeAreaInsetTop"]
                : 0.0;
            var safeAreaInsetBottom = Application.Current.Resources.ContainsKey("SafeAreaInsetBottom")
                ? (double)Application.Current.Resources["SafeAreaInsetBottom"]
                : 0.0;

            Padding = new Thickness(0, safeAreaInsetTop, 0, safeAreaInsetBottom);

            WebViewPresenter = new WebViewPresenter();
            Content = WebViewPresenter;
        }

        public void Configure(Func<string, Task<bool>> actOnNavigating, Action<WebNavigationResult, string> actOnNavigated)
        {
            EnsurePresenter();
            WebViewPresenter.Configure(actOnNavigating, actOnNavigated);
        }

        public void Initialize(VeltalixWebViewSourceType sourceType, string source)
        {
            EnsurePresenter();
            WebViewPresenter.Initialize(sourceType, source, WebViewLoaderVisibility.OnlyRootPage);
        }

        public void Reload()
        {
            WebViewPresenter?.Reload();
        }

        public void Dispose()
        {
            if (WebViewPresenter != null)
            {
                WebViewPresenter.Dispose();
                WebViewPresenter = null;
            }
        }

        /// <summary>
        /// After Dispose this builds a new presenter and makes it the page content again.
        /// </summary>
        private void EnsurePresenter()
        {
            if (WebViewPresenter == null)
            {
                WebViewPresenter = new WebViewPresenter();
                Content = WebViewPresenter;
            }
        }
    }
}
