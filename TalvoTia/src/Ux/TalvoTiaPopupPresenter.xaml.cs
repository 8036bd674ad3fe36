/*
 * Drives a popup view whose image, texts, buttons and don't-show-again checkbox are filled in at
 * run time from a PopupConfiguration. Configure stores the tapped-outside action and the close
 * action and wires the checkbox, while Initialize rebuilds the content and records the outside-tap
 * rule and the checkbox callback. Each generated button runs its own command and then CloseAction.
 * Background taps go through HandleTappedOutside, and checkbox changes update ShowAgainCriteria
 * and are passed on to the callback given to Initialize.
 */
using System;
using NGettext;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Veltalix.Forms;
using Veltalix.Model.Core;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TalvoTiaPopupPresenter : PopupPresenter, LocalizableElement
    {
        /// <summary>
        /// When true, HandleTappedOutside ignores background taps, so the popup can only be left
        /// through its buttons.
        /// </summary>
        private bool _isUnclosableTappingOutside;

        /// <summary>
        /// The setter is private because Initialize copies the value from the configuration.
        /// PropertyChanged is raised only when the value actually changes.
        /// </summary>
        public bool IsUnclosableTappingOutside
        {
            get => _isUnclosableTappingOutside;
            private set
            {
                if (_isUnclosableTappingOutside == value) return;
                _isUnclosableTappingOutside = value;
                OnPropertyChanged(nameof(IsUnclosableTappingOutside));
            }
        }

        private Action _closeAction;

        /// <summary>
        /// Each button command invokes this directly after its own command, so Configure has to set
        /// it before any button can be tapped.
        /// </summary>
        public Action CloseAction
        {
            get => _closeAction;
            set
            {
                if (Equals(_closeAction, value)) return;
                _closeAction = value;
                OnPropertyChanged(nameof(CloseAction));
            }
        }

        private PopupShowAgainCriteria _showAgainCriteria;

        public PopupShowAgainCriteria ShowAgainCriteria
        {
            get => _showAgainCriteria;
            set
            {
                if (_showAgainCriteria == value) return;
                _showAgainCriteria = value;
                OnPropertyChanged(nameof(ShowAgainCriteria));
            }
        }

        private Action<PopupShowAgainCriteria> _onShowAgainChoiceChange;

        /// <summary>
        /// Holds the callback passed to Initialize; it stays null until then, and the checkbox
        /// handler skips the call in that case.
        /// </summary>
        private Action<PopupShowAgainCriteria> OnShowAgainChoiceChange
        {
            get => _onShowAgainChoiceChange;
            set
            {
                if (Equals(OnShowAgainChoiceChange, value)) return;
                _onShowAgainChoiceChange = value;
                OnPropertyChanged(nameof(OnShowAgainChoiceChange));
            }
        }

        public TalvoTiaPopupPresenter()
        {
            InitializeComponent();
        }

        public void Configure(Action actOnTappedOutside, Action closeAction)
        {
            base.Configure(actOnTappedOutside);

            CloseAction = closeAction;
            // The checkbox starts unchecked, and its changes go to OnCheckboxStateChange.
            Checkbox.Configure(false, OnCheckboxStateChange);
        }

        public override void Initialize(PopupConfiguration configuration, Action<PopupShowAgainCriteria> onShowAgainChoiceChange)
        {
            // Color.Default means the configuration left the colour unset, so white is used
            // instead.
            PopupBackground.BackgroundColor = configuration.BackgroundColor == Color.Default
                ? Color.White
                : configuration.BackgroundColor;

            TopImage.Source = configuration.TopImageName;
            // Visibility depends only on null: an empty title or text still shows its element.
            TopImage.IsVisible = configuration.TopImageName != null;

            TitleLabel.Text = configuration.Title;
            TitleLabel.IsVisible = configuration.Title != null;

            TextLabel.Text = configuration.Text;
            TextLabel.IsVisible = configuration.Text != null;

            // The container is cleared first, so calling Initialize again replaces the buttons
            // instead of adding to them.
            ButtonsContainer.Children.Clear();
            var buttonConfigurations = configuration.ButtonsConfigurations;
            if (buttonConfigurations != null)
            {
                // An empty list hides the row. Any orientation other than Vertical lays the
                // buttons out horizontally.
                ButtonsContainer.IsVisible = buttonConfigurations.Count > 0;
                ButtonsContainer.Orientation = configuration.ButtonsOrientation ==
                                               PopupButtonsOrientation.Vertical
                    ? StackOrientation.Vertical
                    : StackOrientation.Horizontal;
                // Each lambda captures its own iteration variable, so every command runs the
                // command of its own button configuration.
                foreach (var buttonConfiguration in buttonConfigurations)
                {
                    var button = new Command(() =>
                    {
                        if (buttonConfiguration.Command != null)
                        {
                            buttonConfiguration.Command?.Execute(null);
                        }

                        CloseAction();
                    });
                    View view;
                    // TappableLabel becomes a text label with a tap gesture. Every other type
                    // becomes a rounded Button; its 28 corner radius is half its 56 height, which
                    // gives pill-shaped ends.
                    if (buttonConfiguration.Type == PopupButtonType.TappableLabel)
                    {
                        // The Style is looked up by key in the application resources, so the key
                        // in the configuration must name a Style defined there.
                        view = new Label
                        {
                            Style = (Style) Application.Current.Resources[buttonConfiguration.Style],
                            Text = buttonConfiguration.Title,
                            FontSize = 14.0,
                            HeightRequest = 36.0,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalTextAlignment = TextAlignment.End,
                            Margin = 0.0,
                            Padding = (Thickness) 0.0
                        };
                        view.GestureRecognizers.Add(new TapGestureRecognizer
                        {
                            Command = button
                        });
                    }
                    else
                    {
                        view = new Button
                        {
                            Text = buttonConfiguration.Title,
                            Style = (Style) Application.Current.Resources[buttonConfiguration.Style],
                            HeightRequest = 56.0,
                            CornerRadius = 28,
                            Padding = new Thickness(15.0, 0.0),
                            Command = button
                        };
                    }

                    view.HorizontalOptions = LayoutOptions.Fill;
                    // Each view sits in its own FillAndExpand wrapper, so in a horizontal row the
                    // wrappers share the container's extra width.
                    var stackLayout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Padding = 0.0
                    };
                    stackLayout.Children.Add(view);
                    ButtonsContainer.Children.Add(stackLayout);
                }
            }
            else
            {
                ButtonsContainer.IsVisible = false;
            }

            IsUnclosableTappingOutside = configuration.IsUnclosableTappingOutside;
            Checkbox.IsVisible = configuration.AskDontShowAgain;
            // The callback is stored last, after the checkbox visibility has been set from
            // AskDontShowAgain.
            OnShowAgainChoiceChange = onShowAgainChoiceChange;
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            Checkbox.LabelText = catalog.GetString("Non mostrare più");
        }

        /// <summary>
        /// Protected handler for background taps. It does nothing when outside taps are disabled or
        /// no tapped-outside action was configured.
        /// </summary>
        protected void HandleTappedOutside(object sender, EventArgs e)
        {
            if (IsUnclosableTappingOutside)
            {
                return;
            }

            if (ActOnTappedOutside != null)
            {
                ActOnTappedOutside();
            }
        }

        public void OnCheckboxStateChange(bool selected)
        {
            // Checked maps to DontShowAgain and unchecked to ShowAgain. The inner assignment only
            // repeats the outer one, so both branches leave the same value in the property.
            ShowAgainCriteria = selected
                ? PopupShowAgainCriteria.DontShowAgain
                : (ShowAgainCriteria = PopupShowAgainCriteria.ShowAgain);
            // Reports the resulting criteria, which the setter updated just before.
            OnShowAgainChoiceChange?.Invoke(ShowAgainCriteria);
        }
    }
}
