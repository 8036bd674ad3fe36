/*
 * Builds the presenter's view tree in code and shares it through the private fields. A state
 * layout bound to CurrentState switches between a shimmer placeholder, the service list, an error
 * view with retry, and an empty view. A header with the map/list switch and a disabled search box,
 * plus a hidden navigation bar, are stacked above it.
 */
using System.Collections.Generic;
using System.Linq;
using Veltalix.Forms.Model.Core;
using TalvoTia.Ux.MapControls;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    [XamlFilePath("Ux/Presenters/OnlineServicesPresenter.xaml")]
    public partial class OnlineServicesPresenter : ContentView, VueSharp.Presenter, Veltalix.Model.Core.LocalizableElement, OverlayHost
    {
        private AbsoluteLayout Root;
        private StackLayout OnlineServicesSquidView;
        private MR.Gestures.ListView OnlineServiceList;
        private Grid ListFooterGrid;
        private Label OutOfStockText;
        private Label ErrorTitle;
        private Label ErrorText;
        private Label RetryText;
        private Label EmptyTitle;
        private Label EmptyText;
        private Grid AnimatableContainer;
        private Veltalix.Forms.MaterialSegmentedControl MapContextTarget;
        private OnlineServiceSearchControl OnlineServiceSearch;
        private Veltalix.Forms.NavigationBar OnlineServicesNavBar;

        public OnlineServicesPresenter()
        {
            InitializeComponent();
        }

        private static T AppResource<T>(string key)
        {
            // Throws if the key is missing or holds another type.
            return (T)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            var onlineServiceTemplate = new DataTemplate();
            var onlineServiceLoader = new OnlineServiceTemplateLoader
            {
                parentValues = new object[] { onlineServiceTemplate, resources, this },
                root = this
            };
            ((IDataTemplate)onlineServiceTemplate).LoadTemplate = onlineServiceLoader.LoadDataTemplate;
            resources.Add("onlineServiceTemplate", onlineServiceTemplate);

            var spacingRowTemplate = new DataTemplate();
            var spacingRowLoader = new SpacingRowTemplateLoader
            {
                parentValues = new object[] { spacingRowTemplate, resources, this },
                root = this
            };
            ((IDataTemplate)spacingRowTemplate).LoadTemplate = spacingRowLoader.LoadDataTemplate;
            resources.Add("spacingRowTemplate", spacingRowTemplate);

            var templateSelector = new OnlineServiceDataTemplateSelector
            {
                OnlineServiceTemplate = onlineServiceTemplate,
                SpacingRowTemplate = spacingRowTemplate
            };
            resources.Add("onlineServiceDataTemplateSelector", templateSelector);

            BackgroundColor = AppResource<Color>("white");

            Root = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true
            };

            OnlineServicesSquidView = new StackLayout();
            OnlineServicesSquidView.SetBinding(StateLayout.CurrentStateProperty, "CurrentState");
            AbsoluteLayout.SetLayoutFlags(OnlineServicesSquidView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(OnlineServicesSquidView, new Rectangle(0, 0, 1, 1));
            var stateViews = (IList<StateView>)OnlineServicesSquidView.GetValue(StateLayout.StateViewsProperty);

            // Loading state: shimmering placeholder rows
            var loadingState = new StateView
            {
                StateKey = State.Loading,
                TranslationY = 153,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            var shimmer = new Veltalix.Forms.ShimmerLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 228,
                Margin = new Thickness(30, 0, 0, 0)
            };
            shimmer.SetBinding(Veltalix.Forms.ShimmerLayout.IsLoadingProperty, "IsLoading");
            shimmer.SetValue(Veltalix.Forms.ShimmerLayout.ForegroundGradientColorProperty, Color.FromRgb(239, 244, 248));
            shimmer.SetValue(Veltalix.Forms.ShimmerLayout.BackgroundGradientColorProperty, Color.FromRgb(227, 233, 238));
            shimmer.SetValue(Veltalix.Forms.ShimmerLayout.AngleProperty, -45);
            shimmer.SetValue(Veltalix.Forms.ShimmerLayout.GradientSizeProperty, 0.2f);

            foreach (var top in new[] { 15d, 91d, 167d })
            {
                shimmer.Children.Add(CreatePlaceholder(), new Rectangle(0, top, 80, 20), AbsoluteLayoutFlags.XProportional);
                shimmer.Children.Add(CreatePlaceholder(), new Rectangle(0, top + 24, 300, 22), AbsoluteLayoutFlags.XProportional);
                var separator = new Veltalix.Forms.NonShimmerBox
                {
                    Color = AppResource<Color>("whiteFour"),
                    HeightRequest = 1
                };
                shimmer.Children.Add(separator, new Rectangle(0, top + 61, 1, AbsoluteLayout.AutoSize),
                    AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
            }

            loadingState.Content = shimmer;
            stateViews.Add(loadingState);

            // Success state: the list of online services
            var successState = new StateView
            {
                StateKey = State.Success,
                TranslationY = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            OnlineServiceList = new MR.Gestures.ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = AppResource<Color>("white"),
                ItemTemplate = templateSelector,
                SelectionMode = ListViewSelectionMode.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            OnlineServiceList.SetBinding(ListView.ItemsSourceProperty, "OnlineServices");
            OnlineServiceList.ItemTapped += HandleOnlineServiceTapped;
            OnlineServiceList.Scrolled += HandleListScrolled;

            var infiniteScroll = new InfiniteScrollBehavior();
            infiniteScroll.SetBinding(InfiniteScrollBehavior.IsLoadingMoreProperty, "IsWorking");
            OnlineServiceList.Behaviors.Add(infiniteScroll);

            ListFooterGrid = new Grid
            {
                Padding = new Thickness(0, 20),
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            ListFooterGrid.SetBinding(VisualElement.IsVisibleProperty, "ListBottomAreaIsVisible");
            var hiddenTrigger = new Trigger(typeof(Grid))
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false
            };
            hiddenTrigger.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 0d });
            ListFooterGrid.Triggers.Add(hiddenTrigger);

            var workingIndicator = new ActivityIndicator
            {
                BackgroundColor = Color.Transparent,
                Color = AppResource<Color>("tomato"),
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(workingIndicator, 0);
            workingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsWorking");
            workingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsWorking");
            ListFooterGrid.Children.Add(workingIndicator);

            OutOfStockText = new Label
            {
                Text = "*Non ci sono altri Servizi online da mostrare",
                FontFamily = AppResource<string>("MontserratRegular"),
                FontSize = 14,
                LineHeight = 1.15,
                TextColor = AppResource<Color>("brownish_grey"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            OutOfStockText.SetBinding(VisualElement.IsVisibleProperty, "IsOutOfStock");
            ListFooterGrid.Children.Add(OutOfStockText);

            OnlineServiceList.Footer = ListFooterGrid;
            successState.Content = OnlineServiceList;
            stateViews.Add(successState);

            // Error state
            var errorState = new StateView
            {
                StateKey = State.Error,
                TranslationY = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var errorStack = new StackLayout
            {
                Padding = new Thickness(25, 25, 25, 15),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 225, 0, 0)
            };
            ErrorTitle = new Label
            {
                Text = "*Impossibile caricare i risultati",
                FontFamily = AppResource<string>("MontserratBold"),
                TextColor = AppResource<Color>("dark_blue_grey"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 12)
            };
            errorStack.Children.Add(ErrorTitle);
            ErrorText = new Label
            {
                Text = "*Si è verificato un errore durante il caricamento dei risultati.",
                FontFamily = AppResource<string>("MontserratRegular"),
                TextColor = AppResource<Color>("dark_blue_grey"),
                FontSize = 14,
                LineHeight = 1.3,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10)
            };
            errorStack.Children.Add(ErrorText);
            RetryText = new Label
            {
                Text = "*Riprova",
                FontFamily = AppResource<string>("MontserratBold"),
                TextColor = AppResource<Color>("tomato"),
                FontSize = 14,
                Padding = new Thickness(20, 10),
                TextDecorations = TextDecorations.Underline,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var retryTap = new TapGestureRecognizer();
            retryTap.Tapped += HandleRetryTapped;
            RetryText.GestureRecognizers.Add(retryTap);
            errorStack.Children.Add(RetryText);
            errorState.Content = errorStack;
            stateViews.Add(errorState);

            // Empty state
            var emptyState = new StateView
            {
                StateKey = State.Empty,
                TranslationY = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var emptyStack = new StackLayout
            {
                Padding = new Thickness(25),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 225, 0, 0)
            };
            EmptyTitle = new Label
            {
                Text = "*Nessun risultato trovato",
                FontFamily = AppResource<string>("MontserratBold"),
                TextColor = AppResource<Color>("dark_blue_grey"),
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 12)
            };
            emptyStack.Children.Add(EmptyTitle);
            EmptyText = new Label
            {
                Text = "*Purtroppo in quest’area non sono presenti esercizi convenzionati, esplora la mappa o effettua una ricerca.",
                FontFamily = AppResource<string>("MontserratRegular"),
                TextColor = AppResource<Color>("dark_blue_grey"),
                FontSize = 14,
                LineHeight = 1.3,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            emptyStack.Children.Add(EmptyText);
            emptyState.Content = emptyStack;
            stateViews.Add(emptyState);

            Root.Children.Add(OnlineServicesSquidView);

            // Header with the map/list switch and the search box
            AnimatableContainer = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = AppResource<Color>("white")
            };
            AbsoluteLayout.SetLayoutFlags(AnimatableContainer,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(AnimatableContainer, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            AnimatableContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            AnimatableContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48) });
            AnimatableContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            AnimatableContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            AnimatableContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });

            MapContextTarget = new Veltalix.Forms.MaterialSegmentedControl
            {
                SegmentsFontFamily = AppResource<string>("MontserratBold"),
                SegmentsTextColor = AppResource<Color>("warmGrey"),
                SelectedSegmentsTextColor = AppResource<Color>("white"),
                SelectedSegmentBackgroundColor = AppResource<Color>("tomato"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(MapContextTarget, 1);
            MapContextTarget.SetValue(Veltalix.Forms.MaterialSegmentedControl.SelectedValueProperty, Veltalix.Forms.Segment.Right);
            MapContextTarget.SetValue(PancakeView.BorderProperty, new Xamarin.Forms.PancakeView.Border
            {
                Thickness = 1,
                DrawingStyle = BorderDrawingStyle.Inside,
                Color = AppResource<Color>("whiteThree")
            });
            MapContextTarget.SetValue(PancakeView.ShadowProperty, new DropShadow
            {
                Offset = new Point(0, 2),
                BlurRadius = 5f,
                Color = AppResource<Color>("black08")
            });
            AnimatableContainer.Children.Add(MapContextTarget);

            OnlineServiceSearch = new OnlineServiceSearchControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsEnabled = false,
                EntryPlaceholderColor = AppResource<Color>("brownish_grey"),
                EntryTextColor = AppResource<Color>("black"),
                EntryFontFamily = AppResource<string>("MontserratRegular"),
                EntryPlaceholderFontFamily = AppResource<string>("MontserratRegular"),
                Margin = new Thickness(16, 0)
            };
            Grid.SetRow(OnlineServiceSearch, 3);
            OnlineServiceSearch.SetValue(OnlineServiceSearchControl.EntryFontSizeProperty, 16d);
            OnlineServiceSearch.SetValue(OnlineServiceSearchControl.LeftIconSourceProperty, "icon_search");
            OnlineServiceSearch.SetValue(PancakeView.CornerRadiusProperty, new CornerRadius(8));
            AnimatableContainer.Children.Add(OnlineServiceSearch);

            Root.Children.Add(AnimatableContainer);

            OnlineServicesNavBar = new Veltalix.Forms.NavigationBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 56,
                IsVisible = false,
                Opacity = 0
            };
            OnlineServicesNavBar.SetValue(Veltalix.Forms.NavigationBar.TitleProperty, "*Servizi online");
            OnlineServicesNavBar.SetValue(Veltalix.Forms.NavigationBar.SubtitleProperty, "");
            AbsoluteLayout.SetLayoutFlags(OnlineServicesNavBar,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(OnlineServicesNavBar, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            Root.Children.Add(OnlineServicesNavBar);

            Content = Root;
        }

        /// <summary>
        /// Each shimmer row (tops 15, 91, 167) gets an 80x20 bar at top, a 300x22 bar at top+24 and
        /// a separator at top+61.
        /// </summary>
        private static BoxView CreatePlaceholder()
        {
            return new BoxView
            {
                BackgroundColor = Color.Transparent,
                CornerRadius = 3
            };
        }
    }
}
