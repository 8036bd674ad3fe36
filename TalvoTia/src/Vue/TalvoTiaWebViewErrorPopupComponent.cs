/*
 * Shows a popup for web-view errors. It restyles the base popup with TalvoTia styles from the
 * application resources and turns button taps into VeltalixWebViewErrorPopupResult values.
 * Initialize calls the base Initialize first, then replaces CurrentConfiguration with a restyled
 * copy and pushes it to PopupPresenter. The primary button yields Retry, while the secondary and
 * link buttons both yield Continue.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

using Veltalix.Forms;

namespace TalvoTia.Vue
{
    public class TalvoTiaWebViewErrorPopupComponent : VeltalixPopupComponent<VeltalixWebViewErrorPopupResult>
    {
        /// <summary>
        /// Applies the app-wide TalvoTia popup styles over the base configuration. A style key
        /// missing from the application resources gives null for that slot.
        /// </summary>
        protected override Task Initialize(VeltalixPopupConfiguration state)
        {
            // The task returned by the base call is not awaited, so the restyling works on
            // whatever CurrentConfiguration holds once that call returns.
            base.Initialize(state);

            // An entry that exists but is not a Style makes the cast throw InvalidCastException.
            // Only the application-level dictionary is searched.
            var popupStyle = Xamarin.Forms.Application.Current.Resources.ContainsKey("TalvoTiaPopupStyle")
                ? (Style)Xamarin.Forms.Application.Current.Resources["TalvoTiaPopupStyle"]
                : null;
            var popupBackdropStyle = Xamarin.Forms.Application.Current.Resources.ContainsKey("TalvoTiaPopupBackdropStyle")
                ? (Style)Xamarin.Forms.Application.Current.Resources["TalvoTiaPopupBackdropStyle"]
                : null;
            var iconStyle = Xamarin.Forms.Application.Current.Resources.ContainsKey("TalvoTiaPopupIconStyle")
                ? (Style)Xamarin.Forms.Application.Current.Resources["TalvoTiaPopupIconStyle"]
                : null;
            var titleStyle = Xamarin.Forms.Application.Current.Resources.ContainsKey("TalvoTiaPopupTitleStyle")
                ? (Style)Xamarin.Forms.Application.Current.Resources["TalvoTiaPopupTitleStyle"]
                : null;
            var textStyle = Xamarin.Forms.Application.Current.Resources.ContainsKey("TalvoTiaPopupTextStyle")
                ? (Style)Xamarin.Forms.Application.Current.Resources["TalvoTiaPopupTextStyle"]
                : null;

            // The button styles come from the shared material call-to-action keys, not from
            // TalvoTia-prefixed ones.
            var primaryButtonStyle = Xamarin.Forms.Application.Current.Resources.ContainsKey("PopupMaterialPrimaryCta")
                ? (Style)Xamarin.Forms.Application.Current.Resources["PopupMaterialPrimaryCta"]
                : null;
            var secondaryButtonStyle = Xamarin.Forms.Application.Current.Resources.ContainsKey("PopupMaterialSecondaryCta")
                ? (Style)Xamarin.Forms.Application.Current.Resources["PopupMaterialSecondaryCta"]
                : null;

            // The button styles go to the primary and secondary buttons, and the link style is
            // cleared.
            CurrentConfiguration = CurrentConfiguration
                .WithStyles(
                    buttonsGridStyle: null,
                    backdropStyle: popupBackdropStyle,
                    popupStyle: popupStyle,
                    iconStyle: iconStyle,
                    titleStyle: titleStyle,
                    htmlTextLabelStyle: textStyle,
                    relevantsContainerStyle: null,
                    relevantIconStyle: null,
                    relevantTextStyle: null,
                    primaryButtonStyle: primaryButtonStyle,
                    secondaryButtonStyle: secondaryButtonStyle,
                    linkButtonStyle: null);

            // Runs after the reassignment, so the presenter gets the restyled configuration and
            // not the base one.
            PopupPresenter.SetStyles(CurrentConfiguration);

            return Task.CompletedTask;
        }

        /// <summary>
        /// A link tap gives the same Continue result as the secondary button.
        /// </summary>
        protected override Task HandleLinkButtonTapped()
        {
            // The null-conditional call makes a tap do nothing when no completion source exists.
            CompletionSource?.TrySetResult(VeltalixWebViewErrorPopupResult.Continue);
            return Task.CompletedTask;
        }

        protected override Task HandlePrimaryButtonClicked()
        {
            // Retry is the only result that differs from the other two handlers.
            CompletionSource?.TrySetResult(VeltalixWebViewErrorPopupResult.Retry);
            return Task.CompletedTask;
        }

        protected override Task HandleSecondaryButtonClicked()
        {
            CompletionSource?.TrySetResult(VeltalixWebViewErrorPopupResult.Continue);
            return Task.CompletedTask;
        }
    }
}
