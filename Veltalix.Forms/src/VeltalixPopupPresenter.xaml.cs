/*
 * Presents a popup overlay in two steps: Initialize applies a VeltalixPopupConfiguration, and
 * Configure stores the actions to run. Initialize applies styles through SetStyles, then sets the
 * icon, title, relevants, HTML text, button grid layout and link button. Configure stores the
 * async actions for the primary, secondary and link buttons, passes the outside-tap action to the
 * base overload, and hands the primary and secondary handler methods to their buttons. All three
 * button handlers share the IsActing flag, so while one action is being awaited any further button
 * tap is ignored. Backdrop taps go through HandleBackdropTapped and bypass that flag.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using ButtonDisposition = Veltalix.Forms.VeltalixPopupButtonDisposition;

namespace Veltalix.Forms
{
    public partial class VeltalixPopupPresenter : OverlayPresenter
    {
        /// <summary>
        /// Async actions supplied through Configure; each may be null, in which case the matching
        /// handler only sets and clears IsActing.
        /// </summary>
        private Func<Task> actOnPrimaryButtonClicked;
        private Func<Task> actOnSecondaryButtonClicked;
        private Func<Task> actOnLinkButtonTapped;
        /// <summary>
        /// Backing field for IsActing; true while one of the three button actions is being awaited.
        /// </summary>
        private bool isActing;

        /// <summary>
        /// The setter skips assignment and notification when the new delegate equals the current
        /// one under Delegate.Equals (same method and target), so reconfiguring with the same
        /// delegate raises no PropertyChanged; the parameterless OnPropertyChanged reports this
        /// property's own name.
        /// </summary>
        private Func<Task> ActOnPrimaryButtonClicked
        {
            get => actOnPrimaryButtonClicked;
            set
            {
                if (Equals(actOnPrimaryButtonClicked, value))
                {
                    return;
                }
                actOnPrimaryButtonClicked = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Same equality check and notification as ActOnPrimaryButtonClicked, for the secondary
        /// button's action.
        /// </summary>
        private Func<Task> ActOnSecondaryButtonClicked
        {
            get => actOnSecondaryButtonClicked;
            set
            {
                if (Equals(actOnSecondaryButtonClicked, value))
                {
                    return;
                }
                actOnSecondaryButtonClicked = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Same equality check and notification as ActOnPrimaryButtonClicked, for the link button's
        /// action.
        /// </summary>
        private Func<Task> ActOnLinkButtonTapped
        {
            get => actOnLinkButtonTapped;
            set
            {
                if (Equals(actOnLinkButtonTapped, value))
                {
                    return;
                }
                actOnLinkButtonTapped = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Shared re-entry guard for HandlePrimaryButtonClicked, HandleSecondaryButtonClicked and
        /// HandleLinkButtonTapped; raises PropertyChanged only on an actual change.
        /// </summary>
        private bool IsActing
        {
            get => isActing;
            set
            {
                if (isActing == value)
                {
                    return;
                }

                isActing = value;

                OnPropertyChanged(nameof(IsActing));
            }
        }

        /// <summary>
        /// Exposes the PopupBackdrop element to other code in the assembly.
        /// </summary>
        internal View Backdrop => PopupBackdrop;

        public VeltalixPopupPresenter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Calling this again replaces the stored actions; the handlers read the properties at tap
        /// time, so a new action takes effect on the next tap.
        /// </summary>
        public void Configure(Action actOnTappedOutside, Func<Task> actOnPrimaryButtonClicked, Func<Task> actOnSecondaryButtonClicked, Func<Task> actOnLinkButtonTapped)
        {
            // The outside-tap action goes to the Configure overload that takes only that action;
            // HandleBackdropTapped later invokes ActOnTappedOutside.
            Configure(actOnTappedOutside);
            ActOnPrimaryButtonClicked = actOnPrimaryButtonClicked;
            ActOnSecondaryButtonClicked = actOnSecondaryButtonClicked;
            ActOnLinkButtonTapped = actOnLinkButtonTapped;
            
            // The buttons receive the handler methods rather than the raw actions, so every press
            // passes through the IsActing guard.
            PrimaryButton.Configure(HandlePrimaryButtonClicked, true);
            SecondaryButton.Configure(HandleSecondaryButtonClicked, true);
        }

        /// <summary>
        /// Each section sets visibility from the configuration and writes content only when there
        /// is some, so an empty value hides the element but leaves its earlier content in place.
        /// </summary>
        public void Initialize(VeltalixPopupConfiguration configuration)
        {
            // Styles
            SetStyles(configuration);

            // Icon
            Icon.IsVisible = configuration.HasIcon && !string.IsNullOrEmpty(configuration.IconSource);
            // The source is loaded whenever a path is given, even when HasIcon is false and the
            // icon stays hidden.
            if (!string.IsNullOrEmpty(configuration.IconSource))
            {
                Icon.Source = ImageSource.FromFile(configuration.IconSource);
            }

            // Title
            Title.IsVisible = !string.IsNullOrEmpty(configuration.Title);
            if (!string.IsNullOrEmpty(configuration.Title))
            {
                Title.Text = configuration.Title;
            }

            // Relevants
            RelevantsContainer.IsVisible = configuration.HasRelevantsInfo;
            // The relevant icon's visibility depends only on its path, separately from
            // HasRelevantsInfo, which controls the container.
            RelevantIcon.IsVisible = !string.IsNullOrEmpty(configuration.RelevantIcon);
            if (!string.IsNullOrEmpty(configuration.RelevantIcon))
            {
                RelevantIcon.Source = ImageSource.FromFile(configuration.RelevantIcon);
            }

            // Html Text
            HtmlTextLabel.IsVisible = !string.IsNullOrEmpty(configuration.HtmlText);
            if (!string.IsNullOrEmpty(configuration.HtmlText))
            {
                HtmlTextLabel.HtmlText = configuration.HtmlText;
            }

            // Buttons
            ButtonsGrid.IsVisible = configuration.HasPrimaryButton || configuration.HasSecondaryButton;
            // A button's text is written only when its flag is set; an unflagged button keeps
            // whatever text it had before.
            if (configuration.HasPrimaryButton)
            {
                PrimaryButton.ButtonText = configuration.PrimaryButtonText;
            }
            if (configuration.HasSecondaryButton)
            {
                SecondaryButton.ButtonText = configuration.SecondaryButtonText;
            }
            // Sets the Grid.Row values of the buttons grid and the link button: Normal puts the
            // buttons above the link, Reverse puts the link above; any other value keeps the rows
            // from an earlier call or the XAML.
            switch (configuration.CtaDisposition)
            {
                case VeltalixPopupButtonDisposition.Normal:
                    Grid.SetRow(ButtonsGrid, 0);
                    Grid.SetRow(LinkButton, 1);
                    break;
                case VeltalixPopupButtonDisposition.Reverse:
                    Grid.SetRow(ButtonsGrid, 1);
                    Grid.SetRow(LinkButton, 0);
                    break;
                default:
                    break;
            }
            // Both definition collections are replaced rather than appended to, so a repeated
            // Initialize rebuilds the layout instead of piling up rows and columns.
            if(configuration.HasPrimaryButton || configuration.HasSecondaryButton)
            {
                ButtonsGrid.RowDefinitions = new RowDefinitionCollection();
                ButtonsGrid.ColumnDefinitions = new ColumnDefinitionCollection();
                switch (configuration.ButtonsOrientation)
                {
                    // Vertical uses one star-width column and one auto-height row per flagged
                    // button, so two buttons give rows 0 and 1 and one button gives row 0 only.
                    case StackOrientation.Vertical:
                        ButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        if (configuration.HasPrimaryButton)
                        {
                            ButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        }
                        if (configuration.HasSecondaryButton)
                        {
                            ButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        }
                        if (configuration.HasPrimaryButton && configuration.HasSecondaryButton)
                        {
                            // LeftPrimaryRightSecondary puts the primary on top in row 0 and the
                            // secondary below in row 1; LeftSecondaryRightPrimary and any
                            // unrecognised value put the secondary on top.
                            switch (configuration.ButtonDisposition)
                            {
                                case ButtonDisposition.LeftPrimaryRightSecondary:
                                    Grid.SetRow(PrimaryButton, 0);
                                    Grid.SetRow(SecondaryButton, 1);
                                    break;
                                case ButtonDisposition.LeftSecondaryRightPrimary:
                                default:
                                    Grid.SetRow(PrimaryButton, 1);
                                    Grid.SetRow(SecondaryButton, 0);
                                    break;
                            }
                            Grid.SetColumn(SecondaryButton, 0);
                            Grid.SetColumn(PrimaryButton, 0);
                        }
                        else if(configuration.HasPrimaryButton || configuration.HasSecondaryButton)
                        {
                            // Reached when exactly one button is flagged: that button takes the
                            // single row 0, and column 0 is set on both buttons whichever one is
                            // flagged.
                            if (configuration.HasPrimaryButton)
                            {
                                Grid.SetRow(PrimaryButton, 0);
                            }
                            if (configuration.HasSecondaryButton)
                            {
                                Grid.SetRow(SecondaryButton, 0);
                            }
                            Grid.SetColumn(SecondaryButton, 0);
                            Grid.SetColumn(PrimaryButton, 0);
                        }
                        break;
                    // Horizontal uses one auto-height row and one star-width column per flagged
                    // button, so two buttons split the width equally.
                    case StackOrientation.Horizontal:
                        ButtonsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        if (configuration.HasPrimaryButton)
                        {
                            ButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        }
                        if (configuration.HasSecondaryButton)
                        {
                            ButtonsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                        }
                        if (configuration.HasPrimaryButton && configuration.HasSecondaryButton)
                        {
                            switch (configuration.ButtonDisposition)
                            {
                                // In the horizontal layout this value puts the primary button in
                                // the left column and the secondary in the right, as the vertical
                                // layout puts the primary first for the same value.
                                case ButtonDisposition.LeftPrimaryRightSecondary:
                                    Grid.SetColumn(SecondaryButton, 1);
                                    Grid.SetColumn(PrimaryButton, 0);
                                    break;
                                case ButtonDisposition.LeftSecondaryRightPrimary:
                                // Unrecognised values share this case: secondary left, primary
                                // right.
                                default:
                                    Grid.SetColumn(SecondaryButton, 0);
                                    Grid.SetColumn(PrimaryButton, 1);
                                    break;
                            }
                            Grid.SetRow(SecondaryButton, 0);
                            Grid.SetRow(PrimaryButton, 0);
                        }
                        else if (configuration.HasPrimaryButton || configuration.HasSecondaryButton)
                        {
                            // With one button, it takes the only column, 0, and so fills the full
                            // width.
                            if (configuration.HasPrimaryButton)
                            {
                                Grid.SetColumn(PrimaryButton, 0);
                            }
                            if (configuration.HasSecondaryButton)
                            {
                                Grid.SetColumn(SecondaryButton, 0);
                            }
                            Grid.SetRow(SecondaryButton, 0);
                            Grid.SetRow(PrimaryButton, 0);
                        }
                        break;
                    // Any other orientation leaves both new collections empty and the button
                    // positions as they were.
                    default:
                        break;
                }
            }

            // LinkButton
            LinkButton.IsVisible = configuration.HasLinkButton;
            // Link text is written only when the link is shown; a hidden link keeps its earlier
            // text.
            if (configuration.HasLinkButton)
            {
                LinkButton.Text = configuration.LinkButtonText;
            }
        }

        /// <summary>
        /// Copies each non-null style onto its element; a null style leaves the element's current
        /// style from XAML or an earlier call untouched, so styles cannot be cleared through this
        /// method. Initialize calls it first, and it can also be called alone to restyle without
        /// touching content or layout.
        /// </summary>
        public void SetStyles(VeltalixPopupConfiguration configuration)
        {
            // ButtonsGrid style
            if (configuration.ButtonsGridStyle != null)
            {
                ButtonsGrid.Style = configuration.ButtonsGridStyle;
            }

            // Backdrop style
            if (configuration.BackdropStyle != null)
            {
                PopupBackdrop.Style = configuration.BackdropStyle;
            }

            // PopupContent style
            if (configuration.PopupStyle != null)
            {
                PopupContent.Style = configuration.PopupStyle;
            }

            // Icon style
            if (configuration.IconStyle != null)
            {
                Icon.Style = configuration.IconStyle;
            }

            // Title style
            if (configuration.TitleStyle != null)
            {
                Title.Style = configuration.TitleStyle;
            }

            // HtmlTextLabel style
            if (configuration.HtmlTextLabelStyle != null)
            {
                HtmlTextLabel.Style = configuration.HtmlTextLabelStyle;
            }

            // RelevantsContainer style
            if (configuration.RelevantsContainerStyle != null)
            {
                RelevantsContainer.Style = configuration.RelevantsContainerStyle;
            }

            // RelevantIcon style
            if (configuration.RelevantIconStyle != null)
            {
                RelevantIcon.Style = configuration.RelevantIconStyle;
            }

            // RelevantText style
            if (configuration.RelevantTextStyle != null)
            {
                RelevantText.Style = configuration.RelevantTextStyle;
            }

            // PrimaryButton style
            if (configuration.PrimaryButtonStyle != null)
            {
                PrimaryButton.Style = configuration.PrimaryButtonStyle;
            }

            // SecondaryButton style
            if (configuration.SecondaryButtonStyle != null)
            {
                SecondaryButton.Style = configuration.SecondaryButtonStyle;
            }

            // LinkButton style
            if (configuration.LinkButtonStyle != null)
            {
                LinkButton.Style = configuration.LinkButtonStyle;
            }
        }

        /// <summary>
        /// Invokes the outside-tap action if one is set; unlike the button handlers it does not
        /// check or set IsActing, so it runs even while a button action is being awaited.
        /// </summary>
        private void HandleBackdropTapped(object sender, EventArgs e)
        {
            ActOnTappedOutside?.Invoke();
        }

        /// <summary>
        /// Returns at once if any button action is in progress; otherwise holds IsActing for the
        /// whole await, and the finally clears it even if the action throws, so a failure does not
        /// lock out the buttons. Example: a tap on the primary button while the secondary's action
        /// is still awaited is dropped, not queued.
        /// </summary>
        private async Task HandleSecondaryButtonClicked()
        {
            if(IsActing)
            {
                return;
            }
            IsActing = true;
            try
            {
                if(ActOnSecondaryButtonClicked != null)
                {
                    await ActOnSecondaryButtonClicked();
                }
            }
            finally
            {
                IsActing = false;
            }
        }

        /// <summary>
        /// Same guard and cleanup as HandleSecondaryButtonClicked, applied to the primary action.
        /// </summary>
        private async Task HandlePrimaryButtonClicked()
        {
            if (IsActing)
            {
                return;
            }
            IsActing = true;
            try
            {
                if (ActOnPrimaryButtonClicked != null)
                {
                    await ActOnPrimaryButtonClicked();
                }
            }
            finally
            {
                IsActing = false;
            }
        }

        /// <summary>
        /// Event-handler form of the same guard; being async void, it returns to the event raiser
        /// at the first await, and an exception from the action is not delivered to any caller,
        /// though the finally still resets IsActing.
        /// </summary>
        private async void HandleLinkButtonTapped(object sender, EventArgs e)
        {
            if (IsActing)
            {
                return;
            }
            IsActing = true;
            try
            {
                if (ActOnLinkButtonTapped != null)
                {
                    await ActOnLinkButtonTapped();
                }
            }
            finally
            {
                IsActing = false;
            }
        }
    }
}
