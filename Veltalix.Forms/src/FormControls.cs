/*
 * Reusable Xamarin.Forms controls for pages: a navigation bar, a two-segment switch, a section
 * headline and two entry types. Each control keeps its look in bindable properties whose
 * propertyChanged callbacks push the new value into private child views, so a binding or a direct
 * set both redraw it. Initial looks are set in field initializers or the constructor, because a
 * bindable property keeps its default without raising propertyChanged. Taps are passed out through
 * a command or through a callback handed in by Configure; the entries only add bindable
 * properties.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Veltalix.Forms.Model;
using Xamarin.Forms.PancakeView;

namespace Veltalix.Forms
{
    /// <summary>
    /// The bar at the top of a pushed page: a back button (when there is a command for it), the
    /// title and a subtitle.
    /// </summary>
    public class NavigationBar : ContentView
    {
        /// <summary>
        /// Copies the title straight into the bold centered label; a null title empties it.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationBar), null,
            propertyChanged: (b, o, n) => ((NavigationBar)b).TitleLabel.Text = (string)n);

        public static readonly BindableProperty SubtitleProperty = BindableProperty.Create(nameof(Subtitle), typeof(string), typeof(NavigationBar), null,
            propertyChanged: (b, o, n) => ((NavigationBar)b).UpdateSubtitle());

        public static readonly BindableProperty BackButtonCommandProperty = BindableProperty.Create(nameof(BackButtonCommand), typeof(ICommand), typeof(NavigationBar), null,
            propertyChanged: (b, o, n) => ((NavigationBar)b).UpdateBackButton());

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public string Subtitle { get => (string)GetValue(SubtitleProperty); set => SetValue(SubtitleProperty, value); }

        public ICommand BackButtonCommand { get => (ICommand)GetValue(BackButtonCommandProperty); set => SetValue(BackButtonCommandProperty, value); }

        /// <summary>
        /// Starts hidden because BackButtonCommand defaults to null and the change callback only
        /// runs when a value is set.
        /// </summary>
        private Button BackButton { get; } = new Button { Text = "<", BackgroundColor = Color.Transparent, IsVisible = false };

        private Label TitleLabel { get; } = new Label { FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };

        private Label SubtitleLabel { get; } = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center, IsVisible = false };

        public NavigationBar()
        {
            // Three columns: 48, the rest, 48. The right 48 column stays empty so the title column
            // is centered whether or not the back button shows.
            var grid = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = 48 }, new ColumnDefinition(), new ColumnDefinition { Width = 48 } } };
            grid.Children.Add(BackButton, 0, 0);
            // Title and subtitle stack with no spacing, vertically centered, in the middle column.
            grid.Children.Add(new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, Children = { TitleLabel, SubtitleLabel } }, 1, 0);
            Content = grid;
        }

        private void UpdateSubtitle()
        {
            SubtitleLabel.Text = Subtitle;
            // Hidden for null or empty, so a bar without subtitle keeps only the title's height.
            SubtitleLabel.IsVisible = !string.IsNullOrEmpty(Subtitle);
        }

        private void UpdateBackButton()
        {
            BackButton.Command = BackButtonCommand;
            // Setting the command back to null hides the button again.
            BackButton.IsVisible = BackButtonCommand != null;
        }
    }

    /// <summary>
    /// Two segments, left and right, of which one is selected; tapping the other one selects it and
    /// reports it.
    /// </summary>
    public class MaterialSegmentedControl : PancakeView
    {
        /// <summary>
        /// Left is selected by default; any change of selection or style reruns UpdateSegments on
        /// both buttons.
        /// </summary>
        public static readonly BindableProperty SelectedValueProperty = BindableProperty.Create(nameof(SelectedValue), typeof(Segment), typeof(MaterialSegmentedControl), Segment.Left,
            propertyChanged: (b, o, n) => ((MaterialSegmentedControl)b).UpdateSegments());

        public static readonly BindableProperty SegmentsFontFamilyProperty = BindableProperty.Create(nameof(SegmentsFontFamily), typeof(string), typeof(MaterialSegmentedControl), null,
            propertyChanged: (b, o, n) => ((MaterialSegmentedControl)b).UpdateSegments());

        public static readonly BindableProperty SegmentsTextColorProperty = BindableProperty.Create(nameof(SegmentsTextColor), typeof(Color), typeof(MaterialSegmentedControl), Color.Gray,
            propertyChanged: (b, o, n) => ((MaterialSegmentedControl)b).UpdateSegments());

        public static readonly BindableProperty SelectedSegmentsTextColorProperty = BindableProperty.Create(nameof(SelectedSegmentsTextColor), typeof(Color), typeof(MaterialSegmentedControl), Color.White,
            propertyChanged: (b, o, n) => ((MaterialSegmentedControl)b).UpdateSegments());

        public static readonly BindableProperty SelectedSegmentBackgroundColorProperty = BindableProperty.Create(nameof(SelectedSegmentBackgroundColor), typeof(Color), typeof(MaterialSegmentedControl), Color.Accent,
            propertyChanged: (b, o, n) => ((MaterialSegmentedControl)b).UpdateSegments());

        public static readonly BindableProperty SegmentsRadiusProperty = BindableProperty.Create(nameof(SegmentsRadius), typeof(int), typeof(MaterialSegmentedControl), 0,
            propertyChanged: (b, o, n) => ((MaterialSegmentedControl)b).UpdateSegments());

        public Segment SelectedValue { get => (Segment)GetValue(SelectedValueProperty); set => SetValue(SelectedValueProperty, value); }

        public string SegmentsFontFamily { get => (string)GetValue(SegmentsFontFamilyProperty); set => SetValue(SegmentsFontFamilyProperty, value); }

        public Color SegmentsTextColor { get => (Color)GetValue(SegmentsTextColorProperty); set => SetValue(SegmentsTextColorProperty, value); }

        public Color SelectedSegmentsTextColor { get => (Color)GetValue(SelectedSegmentsTextColorProperty); set => SetValue(SelectedSegmentsTextColorProperty, value); }

        public Color SelectedSegmentBackgroundColor { get => (Color)GetValue(SelectedSegmentBackgroundColorProperty); set => SetValue(SelectedSegmentBackgroundColorProperty, value); }

        public int SegmentsRadius { get => (int)GetValue(SegmentsRadiusProperty); set => SetValue(SegmentsRadiusProperty, value); }

        /// <summary>
        /// Not bindable: these read and write the button text directly, so no change callback runs.
        /// </summary>
        public string LeftSegmentText { get => LeftSegment.Text; set => LeftSegment.Text = value; }

        public string RightSegmentText { get => RightSegment.Text; set => RightSegment.Text = value; }

        private Button LeftSegment { get; } = new Button();

        private Button RightSegment { get; } = new Button();

        /// <summary>
        /// One callback at a time; Configure replaces any earlier one.
        /// </summary>
        private Action<Segment> ActOnSegmentChanged { get; set; }

        public MaterialSegmentedControl()
        {
            // Both buttons go through Select, which filters out taps on the current segment.
            LeftSegment.Clicked += (sender, e) => Select(Segment.Left);
            RightSegment.Clicked += (sender, e) => Select(Segment.Right);
            var grid = new Grid { ColumnSpacing = 0, ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() } };
            grid.Children.Add(LeftSegment, 0, 0);
            grid.Children.Add(RightSegment, 1, 0);
            Content = grid;
            // Needed once here since default values raise no change callback, so without it the
            // buttons would stay unstyled until some property is set.
            UpdateSegments();
        }

        /// <summary>
        /// Call before the control is tapped for selection changes to be reported; the callback
        /// gets the newly selected segment.
        /// </summary>
        public void Configure(Action<Segment> actOnSegmentChanged)
        {
            ActOnSegmentChanged = actOnSegmentChanged;
        }

        private void Select(Segment segment)
        {
            // Tapping the segment already selected does nothing and reports nothing.
            if (SelectedValue != segment)
            {
                // The selection is stored, and so redrawn, before the callback runs, so the
                // callback sees the new SelectedValue. Setting SelectedValue from code redraws but
                // never calls the callback.
                SelectedValue = segment;
                ActOnSegmentChanged?.Invoke(segment);
            }
        }

        private void UpdateSegments()
        {
            // Both buttons get the same font and radius; only the selected one gets the selected
            // colors. With Right selected, Right shows SelectedSegmentsTextColor on
            // SelectedSegmentBackgroundColor and Left shows SegmentsTextColor on a transparent
            // background.
            foreach (var (button, segment) in new[] { (LeftSegment, Segment.Left), (RightSegment, Segment.Right) })
            {
                var isSelected = SelectedValue == segment;
                button.FontFamily = SegmentsFontFamily;
                // SegmentsRadius defaults to 0, so the buttons are square-cornered until it is
                // set.
                button.CornerRadius = SegmentsRadius;
                button.TextColor = isSelected ? SelectedSegmentsTextColor : SegmentsTextColor;
                button.BackgroundColor = isSelected ? SelectedSegmentBackgroundColor : Color.Transparent;
            }
        }
    }

    /// <summary>
    /// A section title, with an optional description and an action link on its right. Its text is
    /// hidden while its section loads.
    /// </summary>
    public class Headline : Controls.Core.SquidContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Headline), null,
            propertyChanged: (b, o, n) => ((Headline)b).TitleLabel.Text = (string)n);

        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(nameof(TitleColor), typeof(Color), typeof(Headline), Color.Default,
            propertyChanged: (b, o, n) => ((Headline)b).TitleLabel.TextColor = (Color)n);

        /// <summary>
        /// ActionTitle and ActionIcon share UpdateAction, which recomputes text, image and
        /// visibility of the button from both.
        /// </summary>
        public static readonly BindableProperty ActionTitleProperty = BindableProperty.Create(nameof(ActionTitle), typeof(string), typeof(Headline), null,
            propertyChanged: (b, o, n) => ((Headline)b).UpdateAction());

        public static readonly BindableProperty ActionTitleColorProperty = BindableProperty.Create(nameof(ActionTitleColor), typeof(Color), typeof(Headline), Color.Default,
            propertyChanged: (b, o, n) => ((Headline)b).ActionButton.TextColor = (Color)n);

        public static readonly BindableProperty ActionIconProperty = BindableProperty.Create(nameof(ActionIcon), typeof(ImageSource), typeof(Headline), null,
            propertyChanged: (b, o, n) => ((Headline)b).UpdateAction());

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public Color TitleColor { get => (Color)GetValue(TitleColorProperty); set => SetValue(TitleColorProperty, value); }

        public string ActionTitle { get => (string)GetValue(ActionTitleProperty); set => SetValue(ActionTitleProperty, value); }

        public Color ActionTitleColor { get => (Color)GetValue(ActionTitleColorProperty); set => SetValue(ActionTitleColorProperty, value); }

        public ImageSource ActionIcon { get => (ImageSource)GetValue(ActionIconProperty); set => SetValue(ActionIconProperty, value); }

        internal override Layout<View> SquidLayout => null;

        internal override ShimmerLayout ShimmerArea => null;

        internal override System.Collections.Generic.Dictionary<VisualElement, BoxView> ShimmerMatches => null;

        private Label TitleLabel { get; } = new Label { FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };

        private Label DescriptionLabel { get; } = new Label { IsVisible = false };

        /// <summary>
        /// Hidden until UpdateAction finds an action title or icon; EndAndExpand pushes it to the
        /// right end of the title row.
        /// </summary>
        private Button ActionButton { get; } = new Button { BackgroundColor = Color.Transparent, HorizontalOptions = LayoutOptions.EndAndExpand, IsVisible = false };

        private Action ActOnActionTapped { get; set; }

        public Headline()
        {
            // Taps are ignored until Configure has set a callback.
            ActionButton.Clicked += (sender, e) => ActOnActionTapped?.Invoke();
            // Title and action share a horizontal row; the description sits below and takes space
            // only when shown.
            Content = new StackLayout
            {
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { TitleLabel, ActionButton } },
                    DescriptionLabel
                }
            };
        }

        /// <summary>
        /// Sets the callback the action button reports to; a later call replaces it.
        /// </summary>
        public void Configure(Action actOnActionTapped)
        {
            ActOnActionTapped = actOnActionTapped;
        }

        /// <summary>
        /// showsActionIcon: the action link also shows an arrow.
        /// </summary>
        public void Initialize(string title, string description = null, string actionLinkTitle = null, bool showsActionIcon = false)
        {
            // Title, ActionTitle and ActionIcon each go through their property, so their change
            // callbacks update the child views; the description label is set directly.
            Title = title;
            DescriptionLabel.Text = description;
            DescriptionLabel.IsVisible = !string.IsNullOrEmpty(description);
            ActionTitle = actionLinkTitle;
            // The string becomes an ImageSource through its implicit conversion from a file name;
            // passing false clears the icon.
            ActionIcon = showsActionIcon ? "icon_arrow_right" : null;
        }

        public override void Update(ControlState state)
        {
            // Loading and Placeholder hide the whole content; any other state shows it.
            Content.IsVisible = state != ControlState.Loading && state != ControlState.Placeholder;
        }

        /// <summary>
        /// A headline has no placeholder of its own to animate.
        /// </summary>
        public override void StopLoading()
        {
        }

        public override void ResumeLoading()
        {
        }

        public override void DestroyLoading()
        {
        }

        private void UpdateAction()
        {
            ActionButton.Text = ActionTitle;
            ActionButton.ImageSource = ActionIcon;
            // Visible when either part has a value: with no link title but showsActionIcon true,
            // the button shows only the arrow.
            ActionButton.IsVisible = !string.IsNullOrEmpty(ActionTitle) || ActionIcon != null;
        }
    }

    /// <summary>
    /// An entry drawn without its platform border.
    /// </summary>
    public class BorderlessEntry : Entry
    {
        public static readonly BindableProperty PlaceholderFontFamilyProperty = BindableProperty.Create(nameof(PlaceholderFontFamily), typeof(string), typeof(BorderlessEntry), null);

        public string PlaceholderFontFamily { get => (string)GetValue(PlaceholderFontFamilyProperty); set => SetValue(PlaceholderFontFamilyProperty, value); }
    }

    /// <summary>
    /// An entry with a line under it, in the accent color while focused.
    /// </summary>
    public class MaterialEntry : Entry
    {
        /// <summary>
        /// Same property as on BorderlessEntry, declared again since each bindable property is
        /// registered for one declaring type.
        /// </summary>
        public static readonly BindableProperty PlaceholderFontFamilyProperty = BindableProperty.Create(nameof(PlaceholderFontFamily), typeof(string), typeof(MaterialEntry), null);

        public static readonly BindableProperty LineColorProperty = BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(MaterialEntry), Color.Default);

        public static readonly BindableProperty AccentColorProperty = BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(MaterialEntry), Color.Default);

        public string PlaceholderFontFamily { get => (string)GetValue(PlaceholderFontFamilyProperty); set => SetValue(PlaceholderFontFamilyProperty, value); }

        public Color LineColor { get => (Color)GetValue(LineColorProperty); set => SetValue(LineColorProperty, value); }

        public Color AccentColor { get => (Color)GetValue(AccentColorProperty); set => SetValue(AccentColorProperty, value); }
    }
}
