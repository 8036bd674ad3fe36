/*
 * Hosts one web view inside a modal page, creating it lazily and tearing it down on Dispose. Both
 * the navigation Configure and Initialize call EnsurePresenter, so either may run first, and both
 * reach the same presenter, which also supplies the overlay container. Tapping close only runs the
 * action passed to Configure(Action).
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model.Core;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TalvoTiaWebViewModalPresenter : VeltalixContentPage, VeltalixWebViewPresenter, OverlayHost
	{
		public TalvoTiaWebViewModalPresenter()
		{
			InitializeComponent();
		}

		// Properties

		private WebViewPresenter _webViewPresenter;
		private WebViewPresenter WebViewPresenter
		{
			get => _webViewPresenter;
			// OverlayContainer is read through this presenter, so its change is raised here too;
			// setting the same instance raises nothing.
			set
			{
				if (Equals(_webViewPresenter, value))
				{
					return;
				}

				_webViewPresenter = value;
				OnPropertyChanged(nameof(OverlayContainer));
				OnPropertyChanged(nameof(WebViewPresenter));
			}
		}

		private Action _actOnClose;
		private Action ActOnClose
		{
			get => _actOnClose;
			set
			{
				if (Equals(_actOnClose, value))
				{
					return;
				}

				_actOnClose = value;
				OnPropertyChanged(nameof(ActOnClose));
			}
		}

		// Public methods

		public AbsoluteLayout OverlayContainer => WebViewPresenter?.OverlayContainer;

		public override AbsoluteLayout PageContainer => Root;

		public void Configure(Action actOnClose)
		{
			ActOnClose = actOnClose;
		}

		public void Configure(Func<String, Task<Boolean>> actOnNavigating, Action<WebNavigationResult, String> actOnNavigated)
        {
			EnsurePresenter();
			WebViewPresenter.Configure(actOnNavigating, actOnNavigated);
		}

		public void Initialize(VeltalixWebViewSourceType sourceType, String source)
		{
			EnsurePresenter();
			// The loader is always shown while content loads.
			WebViewPresenter.Initialize(sourceType, source, WebViewLoaderVisibility.Always);
		}

		public void Reload()
        {
            // Does nothing until Initialize or the navigation Configure has created a presenter,
            // and again after Dispose.
            WebViewPresenter?.Reload();
        }
		
		// Private methods

		private void EnsurePresenter()
		{
			if (WebViewPresenter == null)
			{
				WebViewPresenter = new WebViewPresenter();
				// Proportional bounds of 0,0,1,1 make the presenter fill the whole of
				// WebViewContainer.
				AbsoluteLayout.SetLayoutFlags(WebViewPresenter, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds(WebViewPresenter, new Rectangle(0, 0, 1, 1));
				WebViewContainer.Children.Add(WebViewPresenter);
			}
		}

		#region Event Handlers

		private void HandleCloseTapped(object sender, EventArgs e)
		{
			// Does nothing if Configure(Action) was never called.
			ActOnClose?.Invoke();
		}

		#endregion

		#region Disposable

		public void Dispose()
		{
			// The presenter is removed from the layout before being disposed, and the field is
			// cleared, so a later Configure or Initialize builds a fresh one.
			if (WebViewPresenter != null)
			{
				if (WebViewContainer.Children.Contains(WebViewPresenter))
					WebViewContainer.Children.Remove(WebViewPresenter);

				WebViewPresenter.Dispose();
				WebViewPresenter = null;
			}
		}

		#endregion
	}
}
