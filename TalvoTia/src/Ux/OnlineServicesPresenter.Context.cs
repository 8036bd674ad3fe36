/*
 * Holds the bindable state and cell templates for the online-services list, and puts overlays on
 * top of it. Context starts out loading, with an empty infinite-scroll collection. Its two
 * computed flags combine IsWorking with the scrolling state to decide footer visibility.
 * SetOverlay and ClearOverlay both call ApplyGrid after changing AnimatableContainer's children.
 */
using System.ComponentModel;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using TalvoTia.Ux.Extensions;
using VueSharp;
using VuexSharp;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using Xamarin.Forms.StateSquid;
using State = Xamarin.Forms.StateSquid.State;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    public partial class OnlineServicesPresenter : ContentView, Presenter, LocalizableElement, OverlayHost
    {
        public class Context : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsLoading { get; set; }
            public Command DisposeCommand { get; set; }
            public InfiniteScrollCollection<DisplayListItem> OnlineServices { get; set; }
            public bool IsWorking { get; set; }

            /// <summary>
            /// True while working, once scrolling reaches OutOfStock, or when forced; OutOfStock
            /// with IsWorking false gives true here and in IsOutOfStock.
            /// </summary>
            public bool ListBottomAreaIsVisible => IsWorking || InfiniteScrollingState == Ux.InfiniteScrollingState.OutOfStock || ForceFooterVisibility;

            /// <summary>
            /// While IsWorking is true this stays false, even at OutOfStock, though the footer
            /// still shows.
            /// </summary>
            public bool IsOutOfStock => !IsWorking && InfiniteScrollingState == Ux.InfiniteScrollingState.OutOfStock;

            public bool ForceFooterVisibility { get; set; }

            public InfiniteScrollingState InfiniteScrollingState { get; set; }
            public State CurrentState { get; set; }

            public Context()
            {
                InfiniteScrollingState = InfiniteScrollingState.NotLoadMore;
                CurrentState = State.Loading;
                IsLoading = true;
                OnlineServices = new InfiniteScrollCollection<DisplayListItem>();
            }
        }

        /// <summary>
        /// Each read builds a new template; the bindings resolve against each item's Name and
        /// Category.UppercaseLocalizedName.
        /// </summary>
        private static DataTemplate OnlineServiceTemplate => new DataTemplate(() =>
        {
            var cell = new OnlineServiceListCell();
            cell.SetBinding(OnlineServiceListCell.TitleProperty, "Name");
            cell.SetBinding(OnlineServiceListCell.CategoryProperty, "Category.UppercaseLocalizedName");
            return new ViewCell { View = cell };
        });

        private static DataTemplate SpacingTemplate => new DataTemplate(() =>
        {
            var spacing = new BoxView { HorizontalOptions = LayoutOptions.FillAndExpand };
            // Each spacing row takes its height from its own item's Height value.
            spacing.SetBinding(VisualElement.HeightRequestProperty, "Height");
            return new ViewCell { View = spacing };
        });

        public void SetOverlay(View overlay)
        {
            AnimatableContainer.Children.Add(overlay);
            OnlineServicesSquidView.ApplyGrid(AnimatableContainer);
        }

        public void ClearOverlay()
        {
            // Removes every child, not only the overlay added last.
            AnimatableContainer.Children.Clear();
            OnlineServicesSquidView.ApplyGrid(AnimatableContainer);
        }
    }
}
