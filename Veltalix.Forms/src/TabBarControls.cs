using System;
using Veltalix.Forms.Core;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.ViewModel;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    /// <summary>
    /// The band behind the tabs. Its height follows the tab bar; the definition tells where the
    /// center button sits over it.
    /// </summary>
    public class TabBarBackgroundPresenter : ContentView
    {
        public class CenterButtonDefinition
        {
            public double ButtonWidth { get; set; }

            public double ButtonHeight { get; set; }

            public double ButtonRadius { get; set; }

            public double ButtonShiftY { get; set; }
        }

        public CenterButtonDefinition CenterButton { get; private set; }

        public TabBarBackgroundPresenter()
        {
            BackgroundColor = Color.White;
        }

        /// <summary>
        /// A null definition means there is no center button.
        /// </summary>
        public void Update(double tabBarHeight, CenterButtonDefinition centerButton)
        {
            HeightRequest = tabBarHeight + 5;
            CenterButton = centerButton;
        }
    }

    /// <summary>
    /// The round button in the middle of the tab bar, raised by ButtonShiftY over it.
    /// </summary>
    public class TabBarCenterButton : Button
    {
        public static readonly BindableProperty ButtonShiftYProperty = BindableProperty.Create(nameof(ButtonShiftY), typeof(double), typeof(TabBarCenterButton), 0.0,
            propertyChanged: (b, o, n) => ((TabBarCenterButton)b).TranslationY = -(double)n);

        public double ButtonShiftY
        {
            get => (double)GetValue(ButtonShiftYProperty);
            set => SetValue(ButtonShiftYProperty, value);
        }

        private Action<double, double> ActOnSizeAllocated { get; set; }

        public void Configure(Action<double, double> actOnSizeAllocated)
        {
            ActOnSizeAllocated = actOnSizeAllocated;
            ActOnSizeAllocated(Width, Height);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            ActOnSizeAllocated?.Invoke(width, height);
        }
    }

    /// <summary>
    /// One tab: its icon and name. A tap runs the tab's commands as its qualification allows.
    /// </summary>
    public class TabBarItemPresenter : StackLayout, TabPresenter
    {
        private Image Icon { get; } = new Image { HeightRequest = 24, HorizontalOptions = LayoutOptions.Center };

        private Label Title { get; } = new Label { FontSize = 10, HorizontalTextAlignment = TextAlignment.Center };

        private TabBarItem Item => BindingContext as TabBarItem;

        public TabBarItemPresenter()
        {
            Spacing = 2;
            VerticalOptions = LayoutOptions.Center;
            Children.Add(Icon);
            Children.Add(Title);
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Item?.TryAndExecuteTabCommands()) });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateVisualState();
        }

        public void UpdateVisualState()
        {
            if (Item == null)
            {
                return;
            }

            Icon.Source = Item.CurrentIcon;
            Title.Text = Item.ItemName;
            Title.FontAttributes = Item.Qualification?.IsSelected == true ? FontAttributes.Bold : FontAttributes.None;
            Opacity = Item.Qualification?.IsDisabled == true ? 0.4 : 1;
        }
    }

    public partial class TabBarPresenter
    {
        /// <summary>
        /// Puts the background behind the tabs, at the bottom, as tall as the tab bar.
        /// </summary>
        private void ActuateTabBarBackground()
        {
            TabBarBackground = CreateTabBarBackground();
            TabBarBackground.HeightRequest = TabBarHeight + 5;
            AbsoluteLayout.SetLayoutBounds(TabBarBackground, new Rectangle(0, 1, 1, -1));
            AbsoluteLayout.SetLayoutFlags(TabBarBackground, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            Children.Insert(0, TabBarBackground);
        }
    }
}
