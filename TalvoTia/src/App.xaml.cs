/*
 * Starts the app only after two independent events have both happened: the platform calling
 * OnStart and the host calling Operate with an IoC container. Each event sets its own flag and
 * then calls ArbitrateStart, which returns early until both flags are true, so the two can arrive
 * in either order. Deep links that arrive before then are queued with TalvoTiaDeeplinker; later
 * ones are resolved through the container's Deeplinker.
 */
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;
using Veltalix.Ioc.Core;
using TalvoTia.Service;
using TalvoTia.Store;
using Xamarin.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace TalvoTia
{
    public partial class App : Application
    {
        private const string APPCENTER_ANDROID_KEY_STAGING = "<APPCENTER_ANDROID_KEY_STAGING>";
        private const string APPCENTER_IOS_KEY_STAGING = "<APPCENTER_IOS_KEY_STAGING>";
        private const string APPCENTER_ANDROID_KEY_PROD = "<APPCENTER_ANDROID_KEY_PROD>";
        private const string APPCENTER_IOS_KEY_PROD = "<APPCENTER_IOS_KEY_PROD>";

        private bool WasOnStartCalled
        {
            get => __WasOnStartCalled;
            set
            {
                // Returning early on an unchanged value means OnPropertyChanged is raised only
                // when the value actually changes.
                if (__WasOnStartCalled == value) return;
                __WasOnStartCalled = value;
                OnPropertyChanged();
            }
        }

        private bool WasOperateCalled
        {
            get => __WasOperateCalled;
            set
            {
                if (__WasOperateCalled == value) return;
                __WasOperateCalled = value;
                OnPropertyChanged();
            }
        }

        private Container Container
        {
            get => __Container;
            set
            {
                if (Equals(__Container, value)) return;
                __Container = value;
                OnPropertyChanged();
            }
        }

        private bool __WasOnStartCalled;
        private bool __WasOperateCalled;
        private Container __Container;

        public App()
        {
            InitializeComponent();
        }

        protected override void OnStart()
        {
            // Both platform keys go into one AppCenter string, which turns on Analytics and
            // Crashes before startup arbitration runs.
            AppCenter.Start($"ios={APPCENTER_IOS_KEY_PROD};android={APPCENTER_ANDROID_KEY_PROD}",
                typeof(Analytics), typeof(Crashes));
            WasOnStartCalled = true;
            ArbitrateStart();
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
            // Container stays null until Operate runs, so a resume that comes before it is
            // skipped.
            if (WasOperateCalled) Container.Resolve<ForegroundService>().OnResume();
        }

        public void Operate(Container container)
        {
            Container = container;
            WasOperateCalled = true;
            ArbitrateStart();
        }

        public bool DeepLinkReceived(DeepLink deepLink)
        {
            if (!WasOperateCalled || !WasOnStartCalled)
            {
                // Returning false tells the caller the link was queued rather than handled.
                TalvoTiaDeeplinker.Enqueue(deepLink);
                return false;
            }

            return Container.Resolve<Deeplinker>().Resolve(deepLink);
        }

        private void ArbitrateStart()
        {
            // Whichever of OnStart or Operate comes second gets past this check and runs the store
            // and sign-in setup.
            if (!WasOnStartCalled || !WasOperateCalled) return;
            // The store is initialized here, with the container at hand, so sign-in never starts
            // against an uninitialized store.
            Container.Resolve<TalvoTiaStore>().InitializeStore();
            Container.Resolve<SigninFlow>().HandleSigninFlow(false);
        }
    }
}
