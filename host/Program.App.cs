using System;
using Veltalix.Forms.Extensions;

namespace TalvoTia.Host
{
    static partial class Program
    {
        static partial void StartApp(HostRunner runner) => PhoneApp.Start(runner);
    }

    /// <summary>
    /// What the phone project does at launch: the app, its container, the start, and the entries
    /// for a deep link and the router's back.
    /// </summary>
    public static class PhoneApp
    {
        public static App Start(HostRunner runner)
        {
            var app = new App();
            var container = new PhoneContainer();
            app.Operate(container);
            app.SendStart();
            runner.DeepLink = uri => app.DeepLinkReceived(uri.ToDeepLinkObject());
            runner.Screen.PopModal = () => container.Resolve<VueSharp.Router>().PopModalComponent();
            return app;
        }
    }
}
