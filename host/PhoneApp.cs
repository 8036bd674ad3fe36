using System;
using Veltalix.Forms.Extensions;

namespace TalvoTia.Host
{
    /// <summary>
    /// What the phone project does at launch: the app, its container, the start, and the entries
    /// for a deep link and the router's back.
    /// </summary>
    public static class PhoneApp
    {
        public static App Start(HostRunner runner)
        {
            var app = new App();
            // As on the phone, a new main page takes the place of all that was shown, modal pages too.
            app.PropertyChanged += (s, e) =>
            {
                var navigation = e.PropertyName == nameof(app.MainPage) ? app.MainPage?.Navigation : null;
                while (navigation?.ModalStack.Count > 0) navigation.PopModalAsync(false);
            };
            var container = new PhoneContainer();
            app.Operate(container);
            app.SendStart();
            runner.DeepLink = uri => app.DeepLinkReceived(uri.ToDeepLinkObject());
            // The app's own scheme, as the phone project declares it: the system hands its addresses to the app.
            Xamarin.Essentials.Launcher.OwnLinks = ("talvotia", runner.DeepLink);
            runner.Screen.PopModal = () => container.Resolve<VueSharp.Router>().PopModalComponent();
            return app;
        }
    }
}
