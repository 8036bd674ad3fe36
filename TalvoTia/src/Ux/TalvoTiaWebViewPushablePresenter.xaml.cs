/*
 * Hosts a lazily created WebViewPresenter inside the XAML WebViewContainer, next to a header title
 * and a close tap handler. The navigation Configure overload and Initialize create the presenter
 * on first use through EnsurePresenter. Reload does nothing until then, and Dispose detaches and
 * disposes the presenter so that the next Configure or Initialize builds a fresh one.
 * OverlayContainer is read from whichever presenter is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Veltalix.Forms;
using Veltalix.Forms.Model.Core;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.GoogleMaps;

namespace TalvoTia.Ux
{
	public partial class TalvoTiaWebViewPushablePresenter : ContentView, VeltalixWebViewPresenter, OverlayHost
    {
	    private WebViewPresenter webViewPresenter;
	    private WebViewPresenter WebViewPresenter
	    {
	    	get => webViewPresenter;
	        set {
                if (object.Equals(webViewPresenter, value)) return;
                webViewPresenter = value;
                // OverlayContainer is derived from the presenter, so bindings to it are notified
                // whenever the presenter is replaced or cleared.
                OnPropertyChanged(nameof(OverlayContainer));
	        	OnPropertyChanged();
            }
	    }

        private Action actOnClose;
        private Action ActOnClose
	    {
	    	get => actOnClose;
	        set {
                if (object.Equals(actOnClose, value)) return;
                actOnClose = value;
                OnPropertyChanged();
            }
	    }

	    public Xamarin.Forms.AbsoluteLayout OverlayContainer => WebViewPresenter?.OverlayContainer;

        public TalvoTiaWebViewPushablePresenter()
	    {
	        InitializeComponent();
        }

        public void Configure(Action actOnClose)
	    {
            // Only stores the callback, without creating a presenter; HandleCloseTapped runs it
            // later, and a null callback makes the tap do nothing.
            ActOnClose = actOnClose;
	    }
        public void Configure(Func<string, Task<bool>> actOnNavigating, Action<WebNavigationResult, string> actOnNavigated)
        {
			this.EnsurePresenter();
            WebViewPresenter.Configure(actOnNavigating, actOnNavigated);
        }
        public void Initialize(Veltalix.Forms.VeltalixWebViewSourceType sourceType, string source)
        {
			this.EnsurePresenter();
            WebViewPresenter.Initialize(sourceType, source, Veltalix.Forms.WebViewLoaderVisibility.OnlyRootPage);
        }

        public void Reload()
        {
	        WebViewPresenter?.Reload();
        }

		public void Dispose()
		{
			if (WebViewPresenter != null) {
				if (this.WebViewContainer.Children.Contains(WebViewPresenter)) {
					this.WebViewContainer.Children.Remove(WebViewPresenter);
				}
				WebViewPresenter.Dispose();
				// Clearing the field lets EnsurePresenter create a new presenter.
				WebViewPresenter = null;
			}
		}

		private void EnsurePresenter() {
			if (WebViewPresenter == null) {
				WebViewPresenter = new WebViewPresenter();
				// With all flags proportional, bounds of (0, 0, 1, 1) make the presenter fill the
				// whole container.
				Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(WebViewPresenter, AbsoluteLayoutFlags.All);
				Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(WebViewPresenter, new Rectangle(0, 0, 1, 1));
				this.WebViewContainer.Children.Add(WebViewPresenter);
			}
		}

		private void HandleCloseTapped(object sender, EventArgs e) {
			this.ActOnClose?.Invoke();
		}

		internal void Update(string headerTitle) {
			this.HeaderTitle.Text = headerTitle;
		}
    }
}
