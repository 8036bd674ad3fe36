using System;
using Veltalix.Forms.Service.Core;
using Xamarin.Essentials;

namespace TalvoTia.Service
{
    /// <summary>
    /// Hands an address to the device, which opens it in the browser or in the app that handles
    /// its scheme (mail, phone, maps).
    /// </summary>
    public class OutsideOpenerEssentials : OutsideOpener
    {
        public void Open(string url)
        {
            Launcher.OpenAsync(new Uri(url));
        }
    }
}
