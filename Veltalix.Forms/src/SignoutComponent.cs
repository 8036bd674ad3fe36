/*
 * Runs sign-out through a SignoutPresenter and completes the component with true once navigation
 * reaches the configured post-logout redirect URI. Initialize gives the presenter the
 * configuration provider, and Configure wires the navigation callbacks. PresentInternal does no
 * work itself, so the result comes from HandleNavigated or from Unpresent.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Provider.Core;
using VueSharp;

namespace Veltalix.Forms;

public class SignoutComponent : AbstractComponent<bool, bool>
{
    private VeltalixConnectConfigurationProvider VeltalixConnectConfigurationProvider { get; }

    private VeltalixConnectAuthorizationProvider VeltalixConnectAuthorizationProvider { get; }

    /// <summary>
    /// Cast with as, so this is null if CreatePresenter yields another presenter type.
    /// </summary>
    private SignoutPresenter SignoutPresenter => Presenter as SignoutPresenter;

    public SignoutComponent(
        VeltalixConnectConfigurationProvider veltalixConnectConfigurationProvider,
        VeltalixConnectAuthorizationProvider veltalixConnectAuthorizationProvider)
    {
        VeltalixConnectConfigurationProvider = veltalixConnectConfigurationProvider;
        VeltalixConnectAuthorizationProvider = veltalixConnectAuthorizationProvider;
    }

    protected override Presenter CreatePresenter()
    {
        return new SignoutPresenter();
    }

    protected override Task Initialize(bool state)
    {
        SignoutPresenter.Initialize(VeltalixConnectConfigurationProvider);
        return Task.CompletedTask;
    }

    protected override Task Configure(bool state)
    {
        SignoutPresenter.Configure(HandleNavigating, HandleNavigated);
        return Task.CompletedTask;
    }

    protected override Task PresentInternal()
    {
        return Task.CompletedTask;
    }

    public override void Unpresent()
    {
        // TrySetResult ignores later completions, so Unpresent and HandleNavigated can both fire
        // without throwing.
        CompletionSource?.TrySetResult(true);
    }

    private async void HandleNavigating(string destinationUrl)
    {
    }

    /// <summary>
    /// The configuration is fetched again on each navigation.
    /// </summary>
    private async void HandleNavigated(string destinationUrl)
    {
        VeltalixConnectConfiguration connectConfig = await VeltalixConnectConfigurationProvider.GetVeltalixConnectConfiguration();
        if (destinationUrl.StartsWith(connectConfig.PostLogoutRedirectUri, StringComparison.InvariantCulture))
        {
            CompletionSource.TrySetResult(true);
        }
    }
}
