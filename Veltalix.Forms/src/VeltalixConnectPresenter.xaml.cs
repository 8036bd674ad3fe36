/*
 * Hosts a web view for the connect flow, with a dimming loader overlay and safe-area insets read
 * from application resources. The constructor reads the insets and hides the loader.
 * Initialize(configurationProvider, codeChallenge) fetches the connect address and loads it.
 * Configure hooks navigation so each request waits on the caller's decision through the navigation
 * hold. Update switches the busy look on the main thread, and the page is its own binding context
 * and overlay host.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Provider.Core;
using Xamarin.Essentials;
using Xamarin.Forms;

// ReSharper disable InconsistentNaming

namespace Veltalix.Forms
{
    public partial class VeltalixConnectPresenter : ContentPage, AutoConnectPresenter, VueSharp.Presenter, OverlayHost, IDisposable
    {
        private Func<string, Task<bool>> actOnNavigating;
        private double SafeAreaInsetTopValue;
        private double SafeAreaInsetBottomValue;
        /// <summary>
        /// One hold for the page's lifetime, used by every navigation event.
        /// </summary>
        private readonly WebNavigationHold navigationHold = new WebNavigationHold();

        private Func<string, Task<bool>> ActOnNavigating
        {
            get => actOnNavigating;
            set
            {
                if (Equals(ActOnNavigating, value)) return;
                actOnNavigating = value;
                OnPropertyChanged(nameof(ActOnNavigating));
            }
        }

        public double SafeAreaInsetTop
        {
            get => SafeAreaInsetTopValue;
            set
            {
                if (SafeAreaInsetTopValue == value) return;
                SafeAreaInsetTopValue = value;
                OnPropertyChanged(nameof(SafeAreaInsetTop));
            }
        }

        public double SafeAreaInsetBottom
        {
            get => SafeAreaInsetBottomValue;
            set
            {
                if (SafeAreaInsetBottomValue == value) return;
                SafeAreaInsetBottomValue = value;
                OnPropertyChanged(nameof(SafeAreaInsetBottom));
            }
        }

        public AbsoluteLayout OverlayContainer => RootLayout;

        public AbsoluteLayout AutoLayout => XAutoLayout;

        public AbsoluteLayout RootLayout => Root;

        public VeltalixConnectPresenter()
        {
            InitializeComponent();
            // A missing resource gives 0; a present one is cast to double, so it must hold a
            // double.
            SafeAreaInsetTop = Application.Current.Resources.ContainsKey("SafeAreaInsetTop")
                ? (double) Application.Current.Resources["SafeAreaInsetTop"]
                : 0;
            SafeAreaInsetBottom = Application.Current.Resources.ContainsKey("SafeAreaInsetBottom")
                ? (double) Application.Current.Resources["SafeAreaInsetBottom"]
                : 0;
            
            
            Update(false);
            // Makes the page its own binding source, so its inset properties can be bound.
            BindingContext = this;
        }

        public void Dispose()
        {
        }

        internal void Initialize(Color loaderColor)
        {
            if (LoaderIndicator != null) LoaderIndicator.Color = loaderColor;
        }

        public void Configure(Func<string, Task<bool>> actOnNavigating)
        {
            // Each call subscribes again, so calling Configure twice would run HandleNavigating
            // twice per navigation.
            WebPage.Navigating += HandleNavigating;
            ActOnNavigating = actOnNavigating;
        }

        /// <summary>
        /// Being async void, callers can't await the load or catch a failure of the address lookup.
        /// </summary>
        public async void Initialize(VeltalixConnectConfigurationProvider configurationProvider, string codeChallenge)
        {
            var uri = (await configurationProvider.GetVeltalixConnectUri(codeChallenge)).ToString();
            WebPage.Source = uri;
            Update(false);
        }

        public void Update(bool isActing)
        {
            // Marshalled to the main thread, so Update may be called from any thread; the change
            // can land after Update has returned.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (WebPage != null) WebPage.Opacity = isActing ? 0.3 : 1;
                // For true, the web view drops to 0.3 opacity and the loader shows and spins; for
                // false, both revert.
                if (ConnectLoader != null) ConnectLoader.IsVisible = LoaderIndicator.IsRunning = isActing;
            });
        }

        private async void HandleNavigating(object sender, WebNavigatingEventArgs e)
        {
            // With no handler set, every navigation proceeds. Otherwise a false answer cancels it.
            // An answer that comes after this event has returned finds the navigation held, and
            // true loads the address again.
            if (ActOnNavigating != null)
            {
                await navigationHold.Decide(WebPage, e, ActOnNavigating);
            }
        }
    }
}
