/*
 * Full page that shows a loading indicator, with an optional page style and indicator style read
 * from application resources. OverlayContainer returns the same layout as AutoLayout, so overlays
 * hosted by this page are added into it. Start and Stop change the indicator through the main
 * thread.
 */
using Veltalix.Forms.Core;
using Veltalix.Forms.Model.Core;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Veltalix.Forms
{
    public partial class LoaderPage : ContentPage, AutoConnectPresenter, OverlayHost
    {
        public new AbsoluteLayout AutoLayout => XAutoLayout;
        public AbsoluteLayout OverlayContainer => AutoLayout;


        public LoaderPage()
        {
            InitializeComponent();

            if (Application.Current.Resources.ContainsKey("LoaderPageStyle"))
                Style = (Style)Application.Current.Resources["LoaderPageStyle"];


            if (Application.Current.Resources.ContainsKey("LoaderPageIndicatorStyle"))
                Loader.Style = (Style)Application.Current.Resources["LoaderPageIndicatorStyle"];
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
