/*
 * Base for sign-in components that run an authorization-code flow with a proof key inside a web
 * view. Initialize generates a fresh verifier, stores it, and hands its SHA-256 challenge to the
 * presenter along with the configuration provider; Configure registers HandleNavigating. When
 * navigation reaches the redirect URI, the component completes with a SigninResult carrying the
 * returned code and the stored verifier, so the verifier must come from the same Initialize as the
 * challenge that was sent. Subclasses supply the loader colour and may override HandleNavigating.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Veltalix.Forms.Dto;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Xform;
using Flurl;
using Xamarin.Forms;
using static Veltalix.Forms.VeltalixWebView;

namespace Veltalix.Forms
{
    public abstract class VeltalixConnectComponent : AbstractComponent<bool, SigninResult>
    {
        /// <summary>
        /// Kept so the result can pair the authorization code with the verifier whose challenge was
        /// sent; it is replaced on every Initialize.
        /// </summary>
        protected string CodeVerifier { get; private set; }

        protected abstract Color LoaderColor { get; }

        OutsideOpener OutsideOpener { get; }

        VeltalixConnectConfigurationProvider VeltalixConnectConfigurationProvider { get; }

        VeltalixConnectAuthorizationProvider VeltalixConnectAuthorizationProvider { get; }

        protected TamperGuardian TamperGuardian { get; }

        protected VeltalixConnectPresenter VeltalixConnectPresenter => Presenter as VeltalixConnectPresenter;

        public VeltalixConnectComponent(VeltalixConnectConfigurationProvider veltalixConnectConfigurationProvider, VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider, TamperGuardian tamperGuardian, OutsideOpener outsideOpener)
        {
            VeltalixConnectConfigurationProvider = veltalixConnectConfigurationProvider;
            VeltalixConnectAuthorizationProvider = veltalixConnectAuthorizationProvider;
            TamperGuardian = tamperGuardian;
            OutsideOpener = outsideOpener;
        }

        protected override VueSharp.Presenter CreatePresenter()
        {
            var veltalixConnectPresenter = new VeltalixConnectPresenter();
            // The loader colour is applied when the presenter is built, before Initialize supplies
            // the challenge.
            veltalixConnectPresenter.Initialize(LoaderColor);

            return veltalixConnectPresenter;
        }

        protected override Task Initialize(bool state)
        {
            CodeVerifier = GetCodeVerifier();
            var codeChallenge = GetCodeChallenge(CodeVerifier);
            VeltalixConnectPresenter.Initialize(VeltalixConnectConfigurationProvider, codeChallenge);

            return Task.CompletedTask;
        }

        protected override Task Configure(bool state)
        {
            VeltalixConnectPresenter.Configure(HandleNavigating);

            return Task.CompletedTask;
        }

        public override void Unpresent() => CompletionSource?.TrySetResult(default);

        private string GetCodeVerifier()
        {
            var rng = RandomNumberGenerator.Create();
            var bytes = new byte[32];
            rng.GetBytes(bytes);
            // 32 random bytes encode to 44 base64 characters ending in one '='. Trimming it and
            // swapping '+' and '/' for '-' and '_' gives a 43-character URL-safe string.
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private string GetCodeChallenge(string codeVerifier)
        {
            var challengeFromVerifier = string.Empty;
            using (var sha256 = SHA256.Create())
            {
                // The SHA-256 of the verifier's UTF-8 bytes is also 32 bytes, so the challenge is
                // likewise 43 URL-safe characters.
                challengeFromVerifier = Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(codeVerifier)))
                .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
            return challengeFromVerifier;
        }

        protected virtual async Task<bool> HandleNavigating(string destinationUrl)
        {
            bool canNavigate = true;

            var veltalixConnectConfiguration = await VeltalixConnectConfigurationProvider.GetVeltalixConnectConfiguration();

            if (destinationUrl.StartsWith(veltalixConnectConfiguration.RedirectUri, StringComparison.InvariantCulture))
            {
                // The null-conditional calls let this branch run even after the presenter or the
                // completion source has been cleared.
                VeltalixConnectPresenter?.Update(true);

                var veltalixAuthenticationResult = destinationUrl.ToAuthenticationResult();

                var result = new SigninResult(veltalixAuthenticationResult.Code, CodeVerifier);

                canNavigate = false;
                CompletionSource?.TrySetResult(result);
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
