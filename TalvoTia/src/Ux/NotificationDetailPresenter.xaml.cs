/*
 * Shows one notification as an HTML page in a WebView, titled "Notifiche" in the nav bar. Callers
 * first Configure the link callback, then Initialize, which pushes title and HTML into the nested
 * Context; its change events drive the page's bindings. Taps on links whose URL starts with
 * "apxaction" stay on the page and go to the callback as the raw URL.
 */
using System;
using NGettext;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Veltalix.Forms;


namespace TalvoTia.Ux {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationDetailPresenter : PushablePresenter, LocalizableElement, OverlayHost {
		private Context ownContext;
		private Action<string> onInboxMessageButtonPressed;

		public Context OwnContext {
			get => ownContext;
			set {
				if (Equals(ownContext, value))
					return;
				ownContext = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The presenter itself is the layout that overlays are added to.
		/// </summary>
		public AbsoluteLayout OverlayContainer => this;

		public Action<string> OnInboxMessageButtonPressed {
			get => onInboxMessageButtonPressed;
			set {
				if (Equals(OnInboxMessageButtonPressed, value))
					return;
				onInboxMessageButtonPressed = value;
				OnPropertyChanged();
			}
		}

		public NotificationDetailPresenter() {
			InitializeComponent();
			// The nav bar binds to the presenter, while everything else binds to OwnContext, set
			// just below.
			NavBar.BindingContext = this;
			OwnContext = new Context();
			BindingContext = OwnContext;
			WebView.Navigating += WebView_Navigating;
		}

		private void WebView_Navigating(object sender, WebNavigatingEventArgs e) {
			var src = e.Source as UrlWebViewSource;
			if (src != null) {
				var url = src.Url;
				// Only "apxaction" URLs are cancelled; other links navigate normally. With no
				// callback set, such a tap is cancelled and dropped.
				if (url != null && url.StartsWith("apxaction")) {
					e.Cancel = true;
					OnInboxMessageButtonPressed?.Invoke(url);
				}

			}

		}

		public void ApplyLocalization(ICatalog catalog) {
			NavBar.Title = catalog.GetString("Notifiche");
		}

		public void Configure(Action<string> onInboxMessageButtonPressed) {
			OnInboxMessageButtonPressed = onInboxMessageButtonPressed;
		}

		public void Initialize(string htmlTitle, string htmlContent) {
			OwnContext.SetHtmlTitle(htmlTitle);
			OwnContext.SetHtmlContent(htmlContent);
		}

		public class Context : INotifyPropertyChanged {
			private string htmlTitle;
			private HtmlWebViewSource htmlSource;

			public event PropertyChangedEventHandler PropertyChanged;

			public string HtmlTitle {
				get => htmlTitle;
				set {
					// Ordinal comparison, so only an exact character match skips the change event.
					if (string.Equals(htmlTitle, value, StringComparison.Ordinal))
						return;
					htmlTitle = value;
					OnPropertyChanged();
				}
			}

			public HtmlWebViewSource HtmlSource {
				get => htmlSource;
				set {
					if (Equals(htmlSource, value))
						return;
					htmlSource = value;
					OnPropertyChanged();
				}
			}
			public Context() {}

			public void SetHtmlTitle(string htmlTitle) {
				HtmlTitle = htmlTitle;
			}

			public void SetHtmlContent(string htmlString) {
				// Builds a new source object each time rather than editing the existing one, so
				// the bound WebView gets a replaced HtmlSource.
				HtmlSource = new HtmlWebViewSource() { Html = htmlString };
			}

			protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}


	}
}
