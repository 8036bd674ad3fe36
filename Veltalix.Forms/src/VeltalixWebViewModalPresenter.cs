/*
 * Hosts a web view page whose content is an AbsoluteLayout root, built lazily, with a
 * WebViewPresenter stretched over it. Configure and Initialize both build the presenter first if
 * it is missing, then forward to it. Dispose releases the presenter and drops the root, so a later
 * Configure or Initialize builds fresh ones. Setting either backing property raises change
 * notifications for it and for the public property derived from it.
 */
using System;
using System.Threading.Tasks;
using VueSharp;
using Veltalix.Forms.Model.Core;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public class VeltalixWebViewModalPresenter : VeltalixContentPage, VeltalixWebViewPresenter, IDisposable
    {
        private WebViewPresenter webViewPresenter;

        private WebViewPresenter WebViewPresenter
        {
            get => webViewPresenter;
            set
            {
                // Skipping equal values avoids raising change notifications when nothing has
                // changed.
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

        AbsoluteLayout pageRoot;
        private AbsoluteLayout PageRoot
        {
            get => pageRoot;
            set
            {
                if (Equals(pageRoot, value))
                {
                    return;
                }

                pageRoot = value;
                OnPropertyChanged(nameof(PageContainer));
                OnPropertyChanged(nameof(PageRoot));
            }
        }

        /// <summary>
        /// Exposes the lazily built root, which stays null until Configure or Initialize has run.
        /// </summary>
        public override AbsoluteLayout PageContainer => PageRoot;

        public VeltalixWebViewModalPresenter()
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

            PageRoot = null;
        }

        private void EnsurePresenter()
        {
            if (WebViewPresenter == null)
            {
                if (PageRoot == null)
                {
                    PageRoot = new AbsoluteLayout();
                }

                WebViewPresenter = new WebViewPresenter();
                // The All flags make the bounds (0, 0, 1, 1) proportional, so the presenter fills
                // the whole root.
                AbsoluteLayout.SetLayoutFlags(WebViewPresenter, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(WebViewPresenter, new Rectangle(0, 0, 1, 1));

                PageRoot.Children.Add(WebViewPresenter);

                Content = PageRoot;
            }
        }
    }
}
