/*
 * Wraps a WebViewPresenter in a ContentView. The presenter is created lazily on the first
 * Configure or Initialize, so until then the content is empty and OverlayContainer is null.
 * Dispose releases the presenter and clears the field, and a later Configure or Initialize builds
 * a new one. Replacing the presenter raises change notifications for it and for OverlayContainer.
 */
using System;
using System.Threading.Tasks;
using VueSharp;
using Veltalix.Forms.Model.Core;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public class VeltalixWebViewPushablePresenter : ContentView, VeltalixWebViewPresenter, IDisposable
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

        public VeltalixWebViewPushablePresenter()
        {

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
