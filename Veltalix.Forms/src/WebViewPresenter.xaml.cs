/*
 * Shows web content, either a URL or an inline HTML string, in a web view with a spinner and an
 * overlay layout, and reports navigations to caller callbacks. Configure stores the Navigating
 * check and the Navigated callback and subscribes both handlers. Initialize chooses the source and
 * the spinner policy, and Dispose unsubscribes. HandleNavigating decides from LoaderVisibility and
 * RootUrl whether to show the spinner, then passes the event to a WebNavigationHold.
 * HandleNavigated hides the spinner. Both handlers share the _isLoading flag, so a later
 * navigation does not change a spinner that is already showing.
 */
using System;
using System.Threading.Tasks;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VeltalixOverlayContainer = Veltalix.Forms.Model.Core.OverlayHost;

namespace Veltalix.Forms
{
    #region Definitions

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPresenter : ContentView,
        Presenter, VeltalixOverlayContainer, IDisposable
    {
        #region Properties And Indexers

        #region On

        /// <summary>
        /// True while the spinner is on. It is set only when the spinner is shown, and cleared on
        /// Navigated or on a cancel.
        /// </summary>
        private bool _isLoading;
        private readonly WebNavigationHold _navigationHold = new WebNavigationHold();
        private Action<WebNavigationResult, string> ActOnNavigated
        {
            get => _actOnNavigated;
            set
            {
                if (object.Equals(ActOnNavigated, value))
                {
                    return;
                }

                _actOnNavigated = value;
                OnPropertyChanged();
            }
        }

        private Func<string, Task<bool>> ActOnNavigating
        {
            get => _actOnNavigating;
            set
            {
                if (object.Equals(ActOnNavigating, value))
                {
                    return;
                }

                _actOnNavigating = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Public

        /// <summary>
        /// Content of the Overlay
        /// </summary>
        public AbsoluteLayout OverlayContainer => RootContainer;
        #endregion

        #region Protected

        #endregion

        #region Internal And Protected

        #endregion

        #region Internal

        #endregion

        #region Fileds
        #region On
        private Action<WebNavigationResult, string> _actOnNavigated;
        private Func<string, Task<bool>> _actOnNavigating;
        #endregion
        #region Public
        #endregion

        #region Protected
        private string _rootUrl;
        private WebViewLoaderVisibility _loaderVisibility;
        private VeltalixWebViewSourceType _currentSourceType;

        private string RootUrl
        {
            get => _rootUrl;
            set
            {
                if (string.Equals(_rootUrl, value, StringComparison.Ordinal))
                {
                    return;
                }

                _rootUrl = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Internal And Protected

        #endregion

        #region Internal


        private WebViewLoaderVisibility LoaderVisibility
        {
            get => _loaderVisibility;
            set
            {
                if (_loaderVisibility == value)
                {
                    return;
                }

                _loaderVisibility = value;
                OnPropertyChanged();
            }
        }
        private VeltalixWebViewSourceType CurrentSourceType
        {
            get => _currentSourceType;
            set
            {
                if (_currentSourceType == value)
                {
                    return;
                }

                _currentSourceType = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #endregion
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public WebViewPresenter()
        {
            InitializeComponent();
        }

        #endregion

        #region Private And Protected Methods


        public void Configure(Func<string, Task<bool>> actOnNavigating,
            Action<WebNavigationResult, string> actOnNavigated)
        {
            ActOnNavigated = actOnNavigated;
            ActOnNavigating = actOnNavigating;
            WebPage.Navigating += HandleNavigating;
            WebPage.Navigated += HandleNavigated;
        }


        /// <summary>
        /// Sets the mode and the spinner policy before the source, since assigning WebPage.Source
        /// starts the navigation that reads them. HTML content forces LoaderVisibility to Never,
        /// whatever was passed, and leaves RootUrl as it was.
        /// </summary>
        public void Initialize(VeltalixWebViewSourceType sourceType, string source, WebViewLoaderVisibility loaderVisibility = WebViewLoaderVisibility.OnlyRootPage)
        {
            CurrentSourceType = sourceType;
            LoaderVisibility = loaderVisibility;
            if (CurrentSourceType == VeltalixWebViewSourceType.Html)
            {
                LoaderVisibility = WebViewLoaderVisibility.Never;
            }
            switch (sourceType)
            {
                case VeltalixWebViewSourceType.Url:
                    RootUrl = source;
                    WebPage.Source = RootUrl;
                    break;
                case VeltalixWebViewSourceType.Html:
                    var htmlSource = new HtmlWebViewSource { Html = source };
                    WebPage.Source = htmlSource;
                    break;
            }
        }

        public void Reload()
        {
            WebPage.Reload();
        }

        #endregion

        #region Event Handlers
        private async void HandleNavigating(object sender, WebNavigatingEventArgs e)
        {
            var shouldDisplayLoader = LoaderVisibility == WebViewLoaderVisibility.Always ||
                (LoaderVisibility == WebViewLoaderVisibility.OnlyRootPage && e.Url == RootUrl);
            // While a spinner is already on, a new navigation leaves it alone, so a follow-up
            // navigation to another URL does not hide it early.
            if (!_isLoading)
            {
                Loader.IsRunning = Loader.IsVisible = shouldDisplayLoader;
                _isLoading = shouldDisplayLoader;
            }
            if (ActOnNavigating != null)
            {
                // The callback answers true to cancel, the opposite of what the hold asks.
                var cancelled = !await _navigationHold.Decide(WebPage, e, async url => !await ActOnNavigating(url));
                // A false answer from the hold is read as a cancel, and the spinner and flag are
                // reset here rather than left for HandleNavigated.
                if (cancelled)
                {
                    Loader.IsRunning = Loader.IsVisible = false;
                    _isLoading = false;
                }
            }
        }

        /// <summary>
        /// Runs for each finished navigation whatever its result, so failed loads also clear the
        /// spinner before the callback gets the result and URL.
        /// </summary>
        private void HandleNavigated(object sender, WebNavigatedEventArgs e)
        {
            Loader.IsRunning = Loader.IsVisible = false;
            _isLoading = false;
            ActOnNavigated?.Invoke(e.Result, e.Url);
        }
        #endregion
        /// <summary>
        /// Removes the handlers that Configure added, one subscription of each per call.
        /// </summary>
        public void Dispose()
        {
            WebPage.Navigating -= HandleNavigating;
            WebPage.Navigated -= HandleNavigated;
        }
    }

    #endregion
}
