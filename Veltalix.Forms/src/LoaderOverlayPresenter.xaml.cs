/*
 * Overlay that shows a backdrop and a loading indicator over other content. The constructor
 * applies optional app-wide styles to both, and Start and Stop switch the indicator through the
 * main thread, so any thread may call them.
 */
using Veltalix.Forms.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Veltalix.Forms
{
    public partial class LoaderOverlayPresenter : OverlayPresenter, AutoConnectPresenter
    {
        public new AbsoluteLayout AutoLayout => XAutoLayout;


        public LoaderOverlayPresenter()
        {
            InitializeComponent();

            // Checking the key first leaves the XAML style in place when the resource is absent,
            // instead of the indexer throwing KeyNotFoundException.
            if (Application.Current.Resources.ContainsKey("LoaderOverlayBackdropStyle"))
                Backdrop.Style = (Style)Application.Current.Resources["LoaderOverlayBackdropStyle"];


            if (Application.Current.Resources.ContainsKey("LoaderOverlayIndicatorStyle"))
                Loader.Style = (Style)Application.Current.Resources["LoaderOverlayIndicatorStyle"];
        }

        internal void Stop()
        {
            MainThread.BeginInvokeOnMainThread(() => Loader.IsRunning = false);
        }


        internal void Start()
        {
            MainThread.BeginInvokeOnMainThread(() => Loader.IsRunning = true);
        }
    }
}
