/*
 * Hosts an autoconnect web flow: the state carries the root URL handed to the presenter, and
 * Configure registers HandleNavigating as the presenter's navigation callback. Each navigation is
 * checked against the redirect URI from the configuration provider. A match ends the component
 * with an AutoconnectResult built from the URL's code, other URLs that must open outside go to the
 * outside opener, and everything else is allowed. Unpresent completes with the default result.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Xform;
using Flurl;
using static Veltalix.Forms.VeltalixWebView;

namespace Veltalix.Forms
{
    public readonly struct VeltalixAutoconnectState
    {
        public string RootUrl { get; }

        public VeltalixAutoconnectState(string rootUrl)
        {
            RootUrl = rootUrl;
        }
    }
    public class VeltalixAutoconnectComponent : AbstractComponent<VeltalixAutoconnectState, AutoconnectResult>
    {
        OutsideOpener OutsideOpener { get; }

        VeltalixConnectConfigurationProvider VeltalixConnectConfigurationProvider { get; set; }

        /// <summary>
        /// A cast of the base Presenter; it is null if that presenter is not a
        /// VeltalixAutoConnectPresenter.
        /// </summary>
        VeltalixAutoConnectPresenter VeltalixAutoConnectPresenter => Presenter as VeltalixAutoConnectPresenter;

        public VeltalixAutoconnectComponent(VeltalixConnectConfigurationProvider veltalixConnectConfigurationProvider, OutsideOpener outsideOpener)
        {
            OutsideOpener = outsideOpener;
            VeltalixConnectConfigurationProvider = veltalixConnectConfigurationProvider;
        }

        protected override VueSharp.Presenter CreatePresenter() => new VeltalixAutoConnectPresenter();

        protected override Task Initialize(VeltalixAutoconnectState state)
        {
            VeltalixAutoConnectPresenter.Initialize(state.RootUrl);

            return Task.CompletedTask;
        }

        protected override Task Configure(VeltalixAutoconnectState state)
        {
            VeltalixAutoConnectPresenter.Configure(HandleNavigating);

            return Task.CompletedTask;
        }

        protected override Task PresentInternal() => Task.CompletedTask;

        public override void Unpresent() => CompletionSource?.TrySetResult(default);

        async Task<bool> HandleNavigating(string destinationUrl)
        {
            // The returned flag reports whether the web view may load the URL; both intercepted
            // branches clear it.
            bool canNavigate = true;

            var veltalixConnectConfiguration = await VeltalixConnectConfigurationProvider.GetVeltalixConnectConfiguration();

            // A prefix match, so any URL that begins with the redirect URI, including one carrying
            // query parameters, is treated as the callback.
            if (destinationUrl.StartsWith(veltalixConnectConfiguration.RedirectUri, StringComparison.InvariantCulture))
            {
                canNavigate = false;
                var veltalixAuthenticationResult = destinationUrl.ToAuthenticationResult();
                var autoconnectResult = new AutoconnectResult(veltalixAuthenticationResult.Code);
                CompletionSource.TrySetResult(autoconnectResult);
            }
            else if (new Url(destinationUrl).MustOpenOutside())
            {
                OutsideOpener.Open(destinationUrl);
                canNavigate = false;
            }

            return canNavigate;
        }
    }
}
