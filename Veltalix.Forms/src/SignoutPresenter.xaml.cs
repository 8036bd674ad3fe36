/*
 * Shows a sign-out web page inside a loader-styled page and passes each navigation URL to
 * callbacks supplied by the caller. Configure attaches the web view handlers and stores the
 * callbacks, and Initialize then fetches the sign-out URI from the configuration provider and
 * loads it.
 */
using Veltalix.Forms.Provider.Core;
using System;
using VueSharp;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public partial class SignoutPresenter : ContentPage, Presenter, IDisposable
    {
        #region Properties
        Action<string> _ActOnNavigating;
        Action<string> ActOnNavigating
        {
            get => _ActOnNavigating;
            set
            {
                // Assigning the same delegate again returns early, so no property-changed
                // notification is raised.
                if (Equals(ActOnNavigating, value))
                {
                    return;
                }

                _ActOnNavigating = value;
                OnPropertyChanged();
            }
        }

        Action<string> _ActOnNavigated;
        Action<string> ActOnNavigated
        {
            get => _ActOnNavigated;
            set
            {
                if (Equals(ActOnNavigated, value))
                {
                    return;
                }

                _ActOnNavigated = value;
                OnPropertyChanged();
            }
        }
        #endregion

        public SignoutPresenter()
        {
            InitializeComponent();

            // Each style is applied only when the application resources define it; otherwise the
            // XAML defaults remain.
            if (Application.Current.Resources.ContainsKey("LoaderPageStyle"))
                Style = (Style)Application.Current.Resources["LoaderPageStyle"];
            if (Application.Current.Resources.ContainsKey("LoaderPageIndicatorStyle"))
                Loader.Style = (Style)Application.Current.Resources["LoaderPageIndicatorStyle"];
        }

        public void Dispose() { }

        public void Configure(Action<string> actOnNavigating, Action<string> actOnNavigated)
        {
            // Each call adds another handler pair, so calling Configure twice invokes the stored
            // callbacks twice per navigation.
            WebPage.Navigating += HandleNavigating;
            WebPage.Navigated += HandleNavigated;

            ActOnNavigating = actOnNavigating;
            ActOnNavigated = actOnNavigated;
        }

        public async void Initialize(VeltalixConnectConfigurationProvider configurationProvider)
        {
            // As an async void method, it returns to the caller before the URI arrives.
            string logoutUri = (await configurationProvider.GetSignoutUri()).ToString();

            WebPage.Source = logoutUri;
        }

        /// <summary>
        /// The null-conditional call ignores navigation events while no callback is set.
        /// </summary>
        void HandleNavigating(object sender, WebNavigatingEventArgs e) => ActOnNavigating?.Invoke(e.Url);

        void HandleNavigated(object sender, WebNavigatedEventArgs e) => ActOnNavigated?.Invoke(e.Url);
    }
}
