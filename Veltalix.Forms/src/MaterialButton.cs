/*
 * A rounded button that wraps a Xamarin.Forms Button and an ActivityIndicator stacked in one Grid
 * cell. Each bindable property's change callback pushes its new value straight onto the inner
 * button or the loader. Setting IsLoading, directly or through SetLoading, shows and runs the
 * loader and can blank the text. Configure must be called to give the button something to do. Taps
 * reach HandleClicked, which runs that action only while the button is not loading.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    /// <summary>
    /// The app's rounded call-to-action button. While IsLoading it shows a loader (instead of its
    /// text when MustReduceToLoading) and ignores taps.
    /// </summary>
    public class MaterialButton : ContentView
    {
        /// <summary>
        /// Each change callback copies the new value onto InnerButton or Loader, so a binding on
        /// the outer property styles the inner control; BindableProperty runs these callbacks only
        /// when the value actually changes.
        /// </summary>
        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(nameof(ButtonText), typeof(string), typeof(MaterialButton), null,
            propertyChanged: (b, o, n) => ((MaterialButton)b).InnerButton.Text = (string)n);

        public static readonly BindableProperty ButtonTextColorProperty = BindableProperty.Create(nameof(ButtonTextColor), typeof(Color), typeof(MaterialButton), Color.Default,
            propertyChanged: (b, o, n) => ((MaterialButton)b).InnerButton.TextColor = (Color)n);

        public static readonly BindableProperty ButtonBackgroundColorProperty = BindableProperty.Create(nameof(ButtonBackgroundColor), typeof(Color), typeof(MaterialButton), Color.Default,
            propertyChanged: (b, o, n) => ((MaterialButton)b).InnerButton.BackgroundColor = (Color)n);

        public static readonly BindableProperty ButtonFontFamilyProperty = BindableProperty.Create(nameof(ButtonFontFamily), typeof(string), typeof(MaterialButton), null,
            propertyChanged: (b, o, n) => ((MaterialButton)b).InnerButton.FontFamily = (string)n);

        public static readonly BindableProperty ButtonFontSizeProperty = BindableProperty.Create(nameof(ButtonFontSize), typeof(double), typeof(MaterialButton), 14.0,
            propertyChanged: (b, o, n) => ((MaterialButton)b).InnerButton.FontSize = (double)n);

        public static readonly BindableProperty ButtonPaddingProperty = BindableProperty.Create(nameof(ButtonPadding), typeof(Thickness), typeof(MaterialButton), default(Thickness),
            propertyChanged: (b, o, n) => ((MaterialButton)b).InnerButton.Padding = (Thickness)n);

        public static readonly BindableProperty ButtonRadiusProperty = BindableProperty.Create(nameof(ButtonRadius), typeof(int), typeof(MaterialButton), 0,
            propertyChanged: (b, o, n) => ((MaterialButton)b).InnerButton.CornerRadius = (int)n);

        public static readonly BindableProperty LoadingColorProperty = BindableProperty.Create(nameof(LoadingColor), typeof(Color), typeof(MaterialButton), Color.Default,
            propertyChanged: (b, o, n) => ((MaterialButton)b).Loader.Color = (Color)n);

        /// <summary>
        /// Has no callback: it is read only in ShowLoading, when IsLoading changes.
        /// </summary>
        public static readonly BindableProperty MustReduceToLoadingProperty = BindableProperty.Create(nameof(MustReduceToLoading), typeof(bool), typeof(MaterialButton), false);

        /// <summary>
        /// Turning IsLoading on or off is what shows or hides the loader and swaps the text.
        /// </summary>
        public static readonly BindableProperty IsLoadingProperty = BindableProperty.Create(nameof(IsLoading), typeof(bool), typeof(MaterialButton), false,
            propertyChanged: (b, o, n) => ((MaterialButton)b).ShowLoading((bool)n));

        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(MaterialButton), false);

        public static readonly BindableProperty ShadowBlurProperty = BindableProperty.Create(nameof(ShadowBlur), typeof(double), typeof(MaterialButton), 0.0);

        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(nameof(ShadowColor), typeof(Color), typeof(MaterialButton), Color.Default);

        public static readonly BindableProperty ShadowOffsetProperty = BindableProperty.Create(nameof(ShadowOffset), typeof(Point), typeof(MaterialButton), default(Point));

        public string ButtonText { get => (string)GetValue(ButtonTextProperty); set => SetValue(ButtonTextProperty, value); }

        public Color ButtonTextColor { get => (Color)GetValue(ButtonTextColorProperty); set => SetValue(ButtonTextColorProperty, value); }

        public Color ButtonBackgroundColor { get => (Color)GetValue(ButtonBackgroundColorProperty); set => SetValue(ButtonBackgroundColorProperty, value); }

        public string ButtonFontFamily { get => (string)GetValue(ButtonFontFamilyProperty); set => SetValue(ButtonFontFamilyProperty, value); }

        public double ButtonFontSize { get => (double)GetValue(ButtonFontSizeProperty); set => SetValue(ButtonFontSizeProperty, value); }

        public Thickness ButtonPadding { get => (Thickness)GetValue(ButtonPaddingProperty); set => SetValue(ButtonPaddingProperty, value); }

        public int ButtonRadius { get => (int)GetValue(ButtonRadiusProperty); set => SetValue(ButtonRadiusProperty, value); }

        public Color LoadingColor { get => (Color)GetValue(LoadingColorProperty); set => SetValue(LoadingColorProperty, value); }

        public bool MustReduceToLoading { get => (bool)GetValue(MustReduceToLoadingProperty); set => SetValue(MustReduceToLoadingProperty, value); }

        public bool IsLoading { get => (bool)GetValue(IsLoadingProperty); set => SetValue(IsLoadingProperty, value); }

        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }

        public double ShadowBlur { get => (double)GetValue(ShadowBlurProperty); set => SetValue(ShadowBlurProperty, value); }

        public Color ShadowColor { get => (Color)GetValue(ShadowColorProperty); set => SetValue(ShadowColorProperty, value); }

        public Point ShadowOffset { get => (Point)GetValue(ShadowOffsetProperty); set => SetValue(ShadowOffsetProperty, value); }

        /// <summary>
        /// Receives every tap and displays the text and colors given through the outer properties.
        /// </summary>
        private Button InnerButton { get; } = new Button();

        /// <summary>
        /// Starts hidden and centered, so when shown it sits over the middle of the button in the
        /// shared grid cell.
        /// </summary>
        private ActivityIndicator Loader { get; } = new ActivityIndicator { IsVisible = false, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

        /// <summary>
        /// Stays null until Configure is called, and until then a tap does nothing.
        /// </summary>
        private Func<Task> ActOnClicked { get; set; }

        public MaterialButton()
        {
            InnerButton.Clicked += HandleClicked;
            // Taps go to the inner button, so the outer IsEnabled is copied onto it whenever it
            // changes.
            PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(IsEnabled)) InnerButton.IsEnabled = IsEnabled; };
            // Loader is added after InnerButton, so in the same grid cell it is drawn on top of
            // the button.
            Content = new Grid { Children = { InnerButton, Loader } };
        }

        /// <summary>
        /// highContrast: the loader is white, for a dark button, unless LoadingColor is set.
        /// </summary>
        public void Configure(Func<Task> actOnClicked, bool highContrast)
        {
            ActOnClicked = actOnClicked;

            // An explicit LoadingColor wins: if it was set to red, Configure leaves the loader red
            // whatever highContrast says. A LoadingColor set after Configure replaces the color
            // chosen here.
            if (LoadingColor == Color.Default)
            {
                Loader.Color = highContrast ? Color.White : Color.Default;
            }
        }

        /// <summary>
        /// Goes through the IsLoading property, so setting the value it already has does not call
        /// ShowLoading again.
        /// </summary>
        public void SetLoading(bool isLoading) => IsLoading = isLoading;

        private void ShowLoading(bool isLoading)
        {
            // The chained assignment keeps visibility and running state equal, so the loader never
            // spins while hidden.
            Loader.IsVisible = Loader.IsRunning = isLoading;
            // With IsLoading and MustReduceToLoading both true the text is cleared and only the
            // spinner shows. With MustReduceToLoading false the text stays next to the spinner.
            // When loading ends, ButtonText is put back.
            InnerButton.Text = isLoading && MustReduceToLoading ? null : ButtonText;
        }

        private async void HandleClicked(object sender, EventArgs e)
        {
            // The handler never sets IsLoading itself, so repeated taps are blocked only if the
            // action or its caller turns loading on.
            if (!IsLoading && ActOnClicked != null)
            {
                await ActOnClicked();
            }
        }
    }
}
