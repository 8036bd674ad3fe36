/*
 * Sample view models and item templates for the UI kit page's demo content. RepeatContext holds
 * ShimmerState items and switches their IsLoading flags together. The bindings in ShimmerTemplate
 * read that flag from each item. Context gathers empty observable collections of the plain record
 * types (banners, monkeys, cards, transactions, addresses, stores, services, accounts) and starts
 * in the Loading state. The DataTemplate properties build the cell views for those collections,
 * some wrapped in a ViewCell and some returned directly.
 */
using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.ViewModel;
using NGettext;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Linq;
using TalvoTia.ViewModel;
using TalvoTia.Ux.HomePageControls;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;
using Style = Xamarin.Forms.Style;

namespace TalvoTia.Ux
{
    public partial class UiKitPage : ContentPage, VueSharp.Presenter
    {
        /// <summary>
        /// Drives a group of shimmer placeholders as one: each ShimmerState in the collection is
        /// switched or torn down together.
        /// </summary>
        public class RepeatContext : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public ObservableCollection<ShimmerState> ShimmerStates { get; set; }

            public RepeatContext()
            {
                ShimmerStates = new ObservableCollection<ShimmerState>();
            }

            public void Stop()
            {
                // Select is lazy, so ToList is what forces every item's assignment to run; without
                // it nothing would change.
                ShimmerStates.Select(s => s.IsLoading = false).ToList();
            }

            public void Start()
            {
                // The same forced-enumeration pattern as Stop, setting every item back to loading.
                ShimmerStates.Select(s => s.IsLoading = true).ToList();
            }

            public void Destroy()
            {
                // Stops loading and then runs each item's dispose command, skipping items whose
                // DisposeCommand is null. ToList again forces the loop to run, and the collection
                // itself keeps its items.
                ShimmerStates.Select(s => {
                    s.IsLoading = false;
                    s.DisposeCommand?.Execute(null);
                    return s;
                }).ToList();
            }
        }

        /// <summary>
        /// Per-item state for one shimmer placeholder, read by the IsLoading binding in
        /// ShimmerTemplate.
        /// </summary>
        public class ShimmerState : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Optional; Destroy only executes it when it is set.
            /// </summary>
            public Command DisposeCommand { get; set; }

            public bool IsLoading { get; set; }

            public ShimmerState(bool isLoading)
            {
                IsLoading = isLoading;
            }
        }

        /// <summary>
        /// Binding context for the page's sample lists, with every collection created empty so
        /// bindings never see null.
        /// </summary>
        public class Context : System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public ObservableCollection<Monkey> Monkeys { get; set; }

            public ObservableCollection<HPBannerElementConfiguration> Banners { get; set; }

            public ObservableCollection<DisplayRetailer> Stores { get; set; }

            public ObservableCollection<DisplayOnlineService> OnlineServices { get; set; }

            public string CarouselTitle { get; set; }

            public ObservableCollection<Card> Cards { get; set; }

            public ObservableCollection<Transaction> Transactions { get; set; }

            public ObservableCollection<AddressType> Addresses { get; set; }

            public ObservableCollection<DisplayAccount> Accounts { get; set; }

            public State CurrentState { get; set; }

            public Context()
            {
                OnlineServices = new ObservableCollection<DisplayOnlineService>();
                Stores = new ObservableCollection<DisplayRetailer>();
                Monkeys = new ObservableCollection<Monkey>();
                Banners = new ObservableCollection<HPBannerElementConfiguration>();
                CarouselTitle = "";
                Cards = new ObservableCollection<Card>();
                Transactions = new ObservableCollection<Transaction>();
                Addresses = new ObservableCollection<AddressType>();
                Accounts = new ObservableCollection<DisplayAccount>();
                // Starts in the StateSquid Loading state until something else assigns
                // CurrentState.
                this.CurrentState = Xamarin.Forms.StateSquid.State.Loading;
            }
        }

        public class HPBannerElementConfiguration
        {
            public string Title { get; set; }
            public string Subtitle { get; set; }
            public string ImageUrl { get; set; }
        }

        public class Monkey : IContentFilter
        {
            public string Name { get; set; }
            public string Location { get; set; }
            public string Details { get; set; }
            public string ImageUrl { get; set; }
            public bool IsFavorite { get; set; }
        }

        public class Card
        {
            public string Title { get; set; }
            public string Amount { get; set; }
            public string ImageUrl { get; set; }
        }

        public class Transaction
        {
            public string Category { get; set; }
            public string Store { get; set; }
            public float Amount { get; set; }
            public string Date { get; set; }
        }

        public class AddressType
        {
            public string Address { get; set; }
        }

        /// <summary>
        /// Each access builds a new template. The bound item must expose IsLoading, which drives
        /// the shimmer animation.
        /// </summary>
        private DataTemplate ShimmerTemplate => new DataTemplate(() =>
        {
            var shimmer = new ShimmerLayout() { BackgroundColor = Color.Red, ForegroundGradientColor = Color.FromHex("#EFF4F8"), BackgroundGradientColor = Color.FromHex("#E3E9EE"), Angle = -45, GradientSize = 0.2f, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 200 };
            shimmer.SetBinding(ShimmerLayout.IsLoadingProperty, "IsLoading");

            var box = new BoxView
            {
                BackgroundColor = Color.Transparent,
                CornerRadius = new CornerRadius(3),
                HeightRequest = 150
            };
            // Position and width are proportional and height is not, so bounds (0, 0, 1, -1) place
            // the box at the top-left at full width. The -1 is AbsoluteLayout's auto-size value,
            // so the height comes from HeightRequest 150.
            AbsoluteLayout.SetLayoutFlags(box, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(box, new Rectangle(0, 0, 1, -1));

            shimmer.Children.Add(box);
            return shimmer;
        });

        /// <summary>
        /// Each access creates a new template whose factory wraps a fresh ChangeAccountCell in a
        /// ViewCell, the cell type list views require.
        /// </summary>
        private DataTemplate ChangeAccountTemplate => new DataTemplate(() => new ViewCell { View = new ChangeAccountCell() });

        private DataTemplate StoreSearchTemplate => new DataTemplate(() => new ViewCell { View = new StoreSearchListCell() });

        private DataTemplate AddressSearchTemplate => new DataTemplate(() => new ViewCell { View = new AddressSearchListCell() });

        private DataTemplate StoreMapTemplate => new DataTemplate(() => new ViewCell { View = new StoreMapListCell() });

        /// <summary>
        /// Binds the cell's title to the item's Name. The category uses a nested path that reads
        /// UppercaseLocalizedName from the item's Category.
        /// </summary>
        private DataTemplate OnlineServiceTemplate => new DataTemplate(() =>
        {
            var cell = new OnlineServiceListCell();
            cell.SetBinding(OnlineServiceListCell.TitleProperty, "Name");
            cell.SetBinding(OnlineServiceListCell.CategoryProperty, "Category.UppercaseLocalizedName");
            return new ViewCell { View = cell };
        });

        /// <summary>
        /// The views are returned directly, not wrapped in a ViewCell.
        /// </summary>
        private DataTemplate BuyableGiftCardTemplate => new DataTemplate(() => new BuyableGiftCardCell());

        private DataTemplate TransactionTemplate => new DataTemplate(() => new TransactionCell());

        private DataTemplate BannerTemplate => new DataTemplate(() => new BannerCarouselTemplate());

        private DataTemplate StoreTemplate => new DataTemplate(() => new StoreCarouselTemplate());
    }
}
