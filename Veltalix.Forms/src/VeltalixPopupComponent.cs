/*
 * Describes and drives a popup overlay. VeltalixPopupConfiguration is an immutable bundle of
 * content, button flags and texts, layout options and optional styles. In Initialize, the
 * component stores it as CurrentConfiguration and hands it to the presenter; in Configure, it
 * wires the presenter's backdrop and three button callbacks. Subclasses decide what each button
 * does and which result ends the popup. A backdrop tap completes with the default result unless
 * the configuration marks the backdrop static or HandleBackdropTapped is overridden.
 */
using System.Threading.Tasks;
using VueSharp;
using Xamarin.Forms;
using Veltalix.Forms.Service;

namespace Veltalix.Forms
{
    public readonly struct VeltalixPopupConfiguration
    {
        public Style ButtonsGridStyle { get; }
        public Style BackdropStyle { get; }
        public Style PopupStyle { get; }
        public Style IconStyle { get; }
        public Style TitleStyle { get; }
        public Style HtmlTextLabelStyle { get; }
        public Style RelevantsContainerStyle { get; }
        public Style RelevantIconStyle { get; }
        public Style RelevantTextStyle { get; }
        public Style PrimaryButtonStyle { get; }
        public Style SecondaryButtonStyle { get; }
        public Style LinkButtonStyle { get; }

        /// <summary>
        /// When true, HandleBackdropTappedInternal ignores backdrop taps.
        /// </summary>
        public bool IsBackdropStatic { get; }

        public bool HasIcon { get; }
        public string IconSource { get; }
        
        public bool HasRelevantsInfo { get; }
        public string RelevantIcon { get; }
        public string RelevantText { get; }

        public string Title { get; }
        public string HtmlText { get; }

        public bool HasPrimaryButton { get; }
        public string PrimaryButtonText { get; }
        
        public bool HasSecondaryButton { get; }
        public string SecondaryButtonText { get; }

        public bool HasLinkButton { get; }
        public string LinkButtonText { get; }

        public StackOrientation ButtonsOrientation { get; }

        public VeltalixPopupButtonDisposition ButtonDisposition { get; }

        /// <summary>
        /// Stored separately from ButtonDisposition; both default to Normal.
        /// </summary>
        public VeltalixPopupButtonDisposition CtaDisposition { get; }

        /// <summary>
        /// The constructor parameters do not share the property names: hasCancel and cancelTitle
        /// fill HasPrimaryButton and PrimaryButtonText, and hasDismiss and dismissTitle fill the
        /// secondary button. message fills HtmlText and iconKey fills IconSource. Every style
        /// defaults to null.
        /// </summary>
        public VeltalixPopupConfiguration(bool hasIcon, string iconKey, string title, bool hasRelevantsInfo = false, string relevantIcon = null, string relevantText = null, string message = null, bool hasCancel = false, string cancelTitle = null, bool hasDismiss = false, string dismissTitle = null, bool hasLinkButton = false, string linkButtonText = null,
                                         StackOrientation buttonsOrientation = StackOrientation.Horizontal, bool isBackdropStatic = false, VeltalixPopupButtonDisposition buttonDisposition = VeltalixPopupButtonDisposition.Normal, VeltalixPopupButtonDisposition ctaDisposition = VeltalixPopupButtonDisposition.Normal,
                                         Style buttonsGridStyle = null, Style backdropStyle = null, Style popupStyle = null, Style iconStyle = null, Style titleStyle = null, Style htmlTextLabelStyle = null, Style relevantsContainerStyle = null, Style relevantIconStyle = null, Style relevantTextStyle = null, 
                                         Style primaryButtonStyle = null, Style secondaryButtonStyle = null, Style linkButtonStyle = null)
        {
            IsBackdropStatic = isBackdropStatic;
            Title = title;
            HasIcon = hasIcon;
            IconSource = iconKey;
            HasRelevantsInfo = hasRelevantsInfo;
            RelevantIcon = relevantIcon;
            RelevantText = relevantText;
            HtmlText = message;
            HasPrimaryButton = hasCancel;
            PrimaryButtonText = cancelTitle;
            HasSecondaryButton = hasDismiss;
            SecondaryButtonText = dismissTitle;
            HasLinkButton = hasLinkButton;
            LinkButtonText = linkButtonText;
            ButtonsOrientation = buttonsOrientation;
            ButtonsGridStyle = buttonsGridStyle;
            BackdropStyle = backdropStyle;
            PopupStyle = popupStyle;
            IconStyle = iconStyle;
            TitleStyle = titleStyle;
            HtmlTextLabelStyle = htmlTextLabelStyle;
            RelevantsContainerStyle = relevantsContainerStyle;
            RelevantIconStyle = relevantIconStyle;
            RelevantTextStyle = relevantTextStyle;
            PrimaryButtonStyle = primaryButtonStyle;
            SecondaryButtonStyle = secondaryButtonStyle;
            LinkButtonStyle = linkButtonStyle;
            CtaDisposition = ctaDisposition;
            ButtonDisposition = buttonDisposition;
        }

        /// <summary>
        /// Returns a copy that keeps every content and layout value and replaces all twelve styles,
        /// including any passed as null; the struct itself is not changed. The arguments are
        /// positional, so their order must follow the constructor's.
        /// </summary>
        public VeltalixPopupConfiguration WithStyles(
            Style buttonsGridStyle, Style backdropStyle, Style popupStyle, Style iconStyle, Style titleStyle, Style htmlTextLabelStyle, Style relevantsContainerStyle, Style relevantIconStyle, Style relevantTextStyle, 
            Style primaryButtonStyle, Style secondaryButtonStyle, Style linkButtonStyle)
        {
            // HasPrimaryButton and HasSecondaryButton go back in through the hasCancel and
            // hasDismiss slots, which keeps the primary and secondary settings in place.
            var configuration = new VeltalixPopupConfiguration(
                HasIcon, IconSource, Title, HasRelevantsInfo, RelevantIcon, RelevantText, HtmlText, 
                HasPrimaryButton, PrimaryButtonText, HasSecondaryButton, SecondaryButtonText, HasLinkButton, LinkButtonText, 
                ButtonsOrientation, IsBackdropStatic, ButtonDisposition, CtaDisposition, 
                buttonsGridStyle, backdropStyle, popupStyle, iconStyle, titleStyle, htmlTextLabelStyle, relevantsContainerStyle, relevantIconStyle, relevantTextStyle,
                primaryButtonStyle, secondaryButtonStyle, linkButtonStyle);

            return configuration;
        }
    }

    /// <summary>
    /// Generic over the popup result; the inherited CompletionSource is completed by the backdrop
    /// handler and by the subclasses' button handlers.
    /// </summary>
    public abstract class VeltalixPopupComponent<TResult> : OverlayComponent<VeltalixPopupConfiguration, TResult>
    {
        public VeltalixPopupComponent()
        {
        }

        /// <summary>
        /// Null if the base Presenter is not a VeltalixPopupPresenter.
        /// </summary>
        protected VeltalixPopupPresenter PopupPresenter => Presenter as VeltalixPopupPresenter;

        /// <summary>
        /// Read on each backdrop tap, so it reflects the latest Initialize. Before any Initialize
        /// it is the default struct, whose IsBackdropStatic is false.
        /// </summary>
        protected VeltalixPopupConfiguration CurrentConfiguration { get; set; }

        /// <summary>
        /// Null while no presenter exists.
        /// </summary>
        public override View Backdrop => PopupPresenter?.Backdrop;

        protected override Presenter CreatePresenter() => new VeltalixPopupPresenter();

        protected override Task Configure(VeltalixPopupConfiguration state)
        {
            // The private wrapper is registered instead of HandleBackdropTapped, so the
            // static-backdrop check runs before any override.
            PopupPresenter.Configure(HandleBackdropTappedInternal, HandlePrimaryButtonClicked, HandleSecondaryButtonClicked, HandleLinkButtonTapped);

            return Task.CompletedTask;
        }

        protected override Task Initialize(VeltalixPopupConfiguration state)
        {
            // Stored before the presenter sees it, so later backdrop taps are judged against the
            // same values.
            CurrentConfiguration = state;

            PopupPresenter.Initialize(CurrentConfiguration);

            return Task.CompletedTask;
        }

        protected override Task PresentInternal() => Task.CompletedTask;

        protected abstract Task HandlePrimaryButtonClicked();
        
        protected abstract Task HandleSecondaryButtonClicked();
        
        protected abstract Task HandleLinkButtonTapped();

        /// <summary>
        /// Overrides can supply a different result or ignore the tap; this one ends the popup with
        /// default(TResult).
        /// </summary>
        protected virtual void HandleBackdropTapped()
        {
            CompletionSource.TrySetResult(default);
        }

        void HandleBackdropTappedInternal()
        {
            if (!CurrentConfiguration.IsBackdropStatic)
            {
                HandleBackdropTapped();
            }
        }
    }
}
