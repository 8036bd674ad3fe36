/*
 * Builds a page that shows many controls: the constructor creates a Context and makes it the
 * BindingContext, may swap the loading state's repeated items for shimmer placeholders, sets up
 * several controls and fills the Context's collections with fixed entries. Click handlers then
 * switch the store carousel between loading, default and error states, call the OnTestPushTapped
 * delegate, and start, stop or destroy the shimmer through ShimmerContext. Bound state lives in
 * OwnContext and ShimmerContext, while StoresCarouselIsLoading is the field the toggle handler
 * keeps between clicks. InitializeComponent must run before anything that touches named XAML
 * elements.
 */
using System;
using System.Linq;
using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.ViewModel;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using TalvoTia.ViewModel;
using MR.Gestures;
using System.Collections;

namespace TalvoTia.Ux
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UiKitPage : Xamarin.Forms.ContentPage, VueSharp.Presenter
    {
        /// <summary>
        /// The page's own view model, which the constructor also assigns as BindingContext.
        /// Assigning a different instance later raises PropertyChanged but does not rebind
        /// BindingContext.
        /// </summary>
        public Context OwnContext
        {
            get => _Context;

            set
            {
                // Setting the value it already holds is a no-op, so bindings are not notified
                // again.
                if (object.Equals(_Context, value))
                    return;

                _Context = value;
                // With no argument, Xamarin.Forms fills in the caller's member name, so listeners
                // see "OwnContext" as the changed property.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the shimmer placeholder states that the constructor may bind into the loading
        /// view. The start, stop and destroy handlers act on this object.
        /// </summary>
        public RepeatContext ShimmerContext
        {
            get => _RepeatContext;

            set
            {
                if (object.Equals(_RepeatContext, value))
                    return;

                _RepeatContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Delegate that Button_Clicked calls with no arguments. It stays null until someone
        /// outside the page assigns it.
        /// </summary>
        public Veltalix.Forms.PushablePresenter.PushDelegate OnTestPushTapped
        {
            get => _OnTestPushTapped;

            set
            {
                if (object.Equals(_OnTestPushTapped, value))
                    return;

                _OnTestPushTapped = value;
                OnPropertyChanged();
            }
        }


        Context _Context;
        RepeatContext _RepeatContext;
        Veltalix.Forms.PushablePresenter.PushDelegate _OnTestPushTapped;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
        /// <summary>
        /// Tells ToggleButton_Clicked which state to apply next. It starts true, so the first click
        /// shows loading.
        /// </summary>
        bool StoresCarouselIsLoading = true;

        public UiKitPage()
        {
            // Must come first, because it creates MySquidView, BannersCarousel, BalanceBox and the
            // other named elements used below.
            InitializeComponent();

            OwnContext = new Context();
            OwnContext.CarouselTitle = "Consigliati";

            BindingContext = OwnContext;
            
            /// Shimmer control
            ShimmerContext = new RepeatContext();
            // Gathers the state views declared on MySquidView, so the code can check whether the
            // Loading state repeats a template.
            IList<StateView> repeatViews = StateLayout.GetStateViews(MySquidView);
            // True only if some Loading state view has a positive RepeatCount and a non-null
            // RepeatTemplate. A null list counts as false.
            bool differentStatesHavingRepeat = repeatViews != null && repeatViews.Any(v=>v.StateKey == State.Loading && v.RepeatCount > 0 && v.RepeatTemplate != null);
            // The swap runs only while the context is in Loading, a repeating Loading view exists,
            // and MySquidView has exactly one child whose items can be replaced.
            if(OwnContext.CurrentState == State.Loading && differentStatesHavingRepeat && MySquidView.Children.Count == 1)
            {
                // The current items of that single child decide how many shimmer entries are
                // created.
                var o = BindableLayout.GetItemsSource(MySquidView.Children[0]);
                if (o != null)
                {
                    // Cast<int> throws InvalidCastException on the first item that is not a boxed
                    // int. Only the number of items matters here: a source of 3 ints gives 3
                    // ShimmerStates.
                    foreach (int index in o.Cast<int>())
                    {
                        // The flag passed here is always true, because this branch runs only when
                        // CurrentState is Loading.
                        var element = new ShimmerState(OwnContext.CurrentState == State.Loading);
                        ShimmerContext.ShimmerStates.Add(element);
                    }

                    // Replaces the child's items with the shimmer list, so the child now shows one
                    // placeholder per original item.
                    BindableLayout.SetItemsSource(MySquidView.Children[0], ShimmerContext.ShimmerStates);
                }
            }

            BannersCarousel.Configure( null);
            // Passes fixed values and the Home type. The meaning of each argument is set by
            // AccountBalanceBox.
            BalanceBox.Initialize(250.0M,"*TOP PREMIUM",true, "*CAMPAIGN NAME", new DateTime(2021,10,02),true,HomePageControls.AccountBalanceBox.Type.Home);
            // Each Create method below appends to a collection on OwnContext. This happens after
            // BindingContext is set.
            CreateMonkeyCollection();
            CreateBannersCollection();
            CreateStoresCollection();
            CreateOnlineServicesCollection();
            CreatesCards();
            CreateTransactions();
            CreateAddresses();
            CreateContos();
        }

        

        void HandleFocus(object sender, FocusEventArgs e)
        {
        }

        void HandleInputTextChanged(object sender, TextChangedEventArgs e)
        {
            
        }
        void ToggleButton_Clicked(object sender, System.EventArgs e)
        {
            // Hides any error panel that ErrorButton_Clicked made visible, whichever state comes
            // next.
            StoresCarouselError.IsVisible = false;
            if (StoresCarouselIsLoading)
            {
                StoresCarousel.Update(Veltalix.Forms.Model.ControlState.Loading);
                StoresCarouselHeadline.Update(Veltalix.Forms.Model.ControlState.Loading);
            }
            else
            {
                StoresCarousel.Update(Veltalix.Forms.Model.ControlState.Default);
                StoresCarouselHeadline.Update(Veltalix.Forms.Model.ControlState.Default);
            }

            // Flips the flag so the next click applies the other state. Trace: true gives Loading
            // and then false; the next click gives Default and then true.
            StoresCarouselIsLoading = !StoresCarouselIsLoading;

        }
        void ErrorButton_Clicked(object sender, System.EventArgs e)
        {
            // The headline goes to Loading while the carousel shows Error. The toggle flag is left
            // as it was, so the next toggle click still applies whatever state the flag holds.
            StoresCarouselHeadline.Update(Veltalix.Forms.Model.ControlState.Loading);
            StoresCarousel.Update(Veltalix.Forms.Model.ControlState.Error);
            StoresCarouselError.IsVisible = true;
        }

        public void CarouselActionHandler()
        {
            System.Console.WriteLine($"Action button pressed");
        }

        /// <summary>
        /// Writes the selected filter names to the console. For filters named A and B it prints
        /// "Selected filters:", a newline, then "A, B".
        /// </summary>
        public void FiltersSelectionChange(IEnumerable<IContentFilter> selectedFilters)
        {
            // Count() walks the whole sequence. A null argument throws ArgumentNullException here.
            if (selectedFilters.Count() > 0)
            {
                System.Console.WriteLine($"Selected filters: \n{string.Join(", ", selectedFilters.Select(v=>v.Name))}");
            }
            else
            {
                System.Console.WriteLine($"Selected filters: \nNONE");
            }
        }

        #region add mock elements
        /// <summary>
        /// Adds five banners with identical title, subtitle and image.
        /// </summary>
        void CreateBannersCollection()
        {
            OwnContext.Banners.Add(new HPBannerElementConfiguration { Title = "Novità!", Subtitle = "Da oggi puoi utilizzare i tuoi Ticket Compliments dall’App", ImageUrl = "https://upload.wikimedia.org/wikipedia/commons/thumb/d/db/Sun_white_icon.svg/1200px-Sun_white_icon.svg.png" });
            OwnContext.Banners.Add(new HPBannerElementConfiguration { Title = "Novità!", Subtitle = "Da oggi puoi utilizzare i tuoi Ticket Compliments dall’App", ImageUrl = "https://upload.wikimedia.org/wikipedia/commons/thumb/d/db/Sun_white_icon.svg/1200px-Sun_white_icon.svg.png" });
            OwnContext.Banners.Add(new HPBannerElementConfiguration { Title = "Novità!", Subtitle = "Da oggi puoi utilizzare i tuoi Ticket Compliments dall’App", ImageUrl = "https://upload.wikimedia.org/wikipedia/commons/thumb/d/db/Sun_white_icon.svg/1200px-Sun_white_icon.svg.png" });
            OwnContext.Banners.Add(new HPBannerElementConfiguration { Title = "Novità!", Subtitle = "Da oggi puoi utilizzare i tuoi Ticket Compliments dall’App", ImageUrl = "https://upload.wikimedia.org/wikipedia/commons/thumb/d/db/Sun_white_icon.svg/1200px-Sun_white_icon.svg.png" });
            OwnContext.Banners.Add(new HPBannerElementConfiguration { Title = "Novità!", Subtitle = "Da oggi puoi utilizzare i tuoi Ticket Compliments dall’App", ImageUrl = "https://upload.wikimedia.org/wikipedia/commons/thumb/d/db/Sun_white_icon.svg/1200px-Sun_white_icon.svg.png" });

        }

        /// <summary>
        /// Adds six cards, made of three distinct entries each added twice.
        /// </summary>
        void CreatesCards()
        {
            OwnContext.Cards.Add(new Card { Title = "Buono regalo Nike", Amount = "Importo libero", ImageUrl = "https://cdn.zeplin.io/6001cc455a42e3555054e981/assets/58BD491E-51A1-4DB3-8CCA-5BA6B196DDBB.png"});
            OwnContext.Cards.Add(new Card { Title = "Buono regalo Primark", Amount = "20 € | 50 € | 100 €", ImageUrl = "https://cdn.zeplin.io/6001cc455a42e3555054e981/assets/0C28D12B-51A5-4B58-8DD8-C69A5E1F783E.png" });
            OwnContext.Cards.Add(new Card { Title = "Carta regalo Bricoio", Amount = "Importo libero", ImageUrl = "https://cdn.zeplin.io/6001cc455a42e3555054e981/assets/3F20BA2E-698E-4672-87B5-D3AB64C6E485.png" });
            OwnContext.Cards.Add(new Card { Title = "Buono regalo Nike", Amount = "Importo libero", ImageUrl = "https://cdn.zeplin.io/6001cc455a42e3555054e981/assets/58BD491E-51A1-4DB3-8CCA-5BA6B196DDBB.png" });
            OwnContext.Cards.Add(new Card { Title = "Buono regalo Primark", Amount = "20 € | 50 € | 100 €", ImageUrl = "https://cdn.zeplin.io/6001cc455a42e3555054e981/assets/0C28D12B-51A5-4B58-8DD8-C69A5E1F783E.png" });
            OwnContext.Cards.Add(new Card { Title = "Carta regalo Bricoio", Amount = "Importo libero", ImageUrl = "https://cdn.zeplin.io/6001cc455a42e3555054e981/assets/3F20BA2E-698E-4672-87B5-D3AB64C6E485.png" });
        }

        /// <summary>
        /// Every service and category gets a new Guid, so Ids differ even though the names and
        /// categories are the same.
        /// </summary>
        void CreateOnlineServicesCollection()
        {
            OwnContext.OnlineServices.Add(new TalvoTia.ViewModel.DisplayOnlineService { Id = Guid.NewGuid().ToString(), Name="Farmacia Ideal",Category= new Veltalix.Forms.ViewModel.DisplayCategory { Id=Guid.NewGuid().ToString(), InvariantName="Istruzione",LocalizedName="Istruzione" } });
            OwnContext.OnlineServices.Add(new TalvoTia.ViewModel.DisplayOnlineService { Id = Guid.NewGuid().ToString(), Name="Farmacia Ideal",Category= new Veltalix.Forms.ViewModel.DisplayCategory { Id=Guid.NewGuid().ToString(), InvariantName="Istruzione",LocalizedName="Istruzione" } });
            OwnContext.OnlineServices.Add(new TalvoTia.ViewModel.DisplayOnlineService { Id = Guid.NewGuid().ToString(), Name="Farmacia Ideal",Category= new Veltalix.Forms.ViewModel.DisplayCategory { Id=Guid.NewGuid().ToString(), InvariantName="Istruzione",LocalizedName="Istruzione" } });
            OwnContext.OnlineServices.Add(new TalvoTia.ViewModel.DisplayOnlineService { Id = Guid.NewGuid().ToString(), Name="Farmacia Ideal",Category= new Veltalix.Forms.ViewModel.DisplayCategory { Id=Guid.NewGuid().ToString(), InvariantName="Istruzione",LocalizedName="Istruzione" } });
        }

        /// <summary>
        /// Adds four retailers with the same name, city, address and distance. They differ only in
        /// their category text and in the new Guid Ids.
        /// </summary>
        void CreateStoresCollection()
        {
            OwnContext.Stores.Add(new DisplayRetailer { Id = Guid.NewGuid().ToString(), Name = "Farmacia Ideal", Category = new Veltalix.Forms.ViewModel.DisplayCategory { Id = Guid.NewGuid().ToString(), InvariantName = "Bellezza, profumeria e salute", LocalizedName = "Bellezza, profumeria e salute" }, City = "Milano", Address = "Via Garibaldi 22", DistanceKm = 11.0 });
            OwnContext.Stores.Add(new DisplayRetailer { Id = Guid.NewGuid().ToString(), Name = "Farmacia Ideal", Category = new Veltalix.Forms.ViewModel.DisplayCategory { Id = Guid.NewGuid().ToString(), InvariantName = "Abbigliamento", LocalizedName = "Abbigliamento" }, City = "Milano", Address = "Via Garibaldi 22", DistanceKm = 11.0 });
            OwnContext.Stores.Add(new DisplayRetailer { Id = Guid.NewGuid().ToString(), Name = "Farmacia Ideal", Category = new Veltalix.Forms.ViewModel.DisplayCategory { Id = Guid.NewGuid().ToString(), InvariantName = "Abbigliamento e articoli sport", LocalizedName = "Abbigliamento e articoli sport" }, City = "Milano", Address = "Via Garibaldi 22", DistanceKm = 11.0 });
            OwnContext.Stores.Add(new DisplayRetailer { Id = Guid.NewGuid().ToString(), Name = "Farmacia Ideal", Category = new Veltalix.Forms.ViewModel.DisplayCategory { Id = Guid.NewGuid().ToString(), InvariantName = "Bellezza, profumeria e salute", LocalizedName = "Bellezza, profumeria e salute" }, City = "Milano", Address = "Via Garibaldi 22", DistanceKm = 11.0 });
            
        }

		/// <summary>
		/// Adds five Monkey entries, each with its own name, location, details and image address.
		/// </summary>
		void CreateMonkeyCollection()
		{
            OwnContext.Monkeys.Add(new Monkey {  Name= "Capuchin Monkey", Location="Central & South America", Details="The capuchin monkeys are New World monkeys of the subfamily Cebinae. Prior to 2011, the subfamily contained only a single genus, Cebus.", ImageUrl="https://upload.wikimedia.org/wikipedia/commons/thumb/4/40/Capuchin_Costa_Rica.jpg/200px-Capuchin_Costa_Rica.jpg"});
            OwnContext.Monkeys.Add(new Monkey { Name = "Baboon", Location = "Africa & Asia", Details = "Baboons are African and Arabian Old World monkeys belonging to the genus Papio, part of the subfamily Cercopithecinae.", ImageUrl = "https://upload.wikimedia.org/wikipedia/commons/thumb/f/fc/Papio_anubis_%28Serengeti%2C_2009%29.jpg/200px-Papio_anubis_%28Serengeti%2C_2009%29.jpg" });
            OwnContext.Monkeys.Add(new Monkey { Name = "Blue Monkey", Location = "Central and East Africa", Details = "The blue monkey or diademed monkey is a species of Old World monkey native to Central and East Africa, ranging from the upper Congo River basin east to the East African Rift and south to northern Angola and Zambia", ImageUrl = "https://upload.wikimedia.org/wikipedia/commons/thumb/8/83/BlueMonkey.jpg/220px-BlueMonkey.jpg" });
            OwnContext.Monkeys.Add(new Monkey { Name = "Squirrel Monkey", Location = "Central & South America", Details = "The squirrel monkeys are the New World monkeys of the genus Saimiri. They are the only genus in the subfamily Saimirinae. The name of the genus Saimiri is of Tupi origin, and was also used as an English name by early researchers.", ImageUrl = "https://upload.wikimedia.org/wikipedia/commons/thumb/2/20/Saimiri_sciureus-1_Luc_Viatour.jpg/220px-Saimiri_sciureus-1_Luc_Viatour.jpg" });
            OwnContext.Monkeys.Add(new Monkey { Name = "Golden Lion Tamarin", Location = "Brazil", Details = "The golden lion tamarin also known as the golden marmoset, is a small New World monkey of the family Callitrichidae.", ImageUrl = "https://upload.wikimedia.org/wikipedia/commons/thumb/8/87/Golden_lion_tamarin_portrait3.jpg/220px-Golden_lion_tamarin_portrait3.jpg" });
        }

        /// <summary>
        /// Date is free text, not a DateTime, so the entries are neither parsed nor sorted by it.
        /// Amount is a float.
        /// </summary>
        void CreateTransactions()
        {
            OwnContext.Transactions.Add(new Transaction { Category = "Bellezza, profumeria e salute", Store = "Farmacia Ideal", Amount = 14.9F, Date = "2 lug, 18:00" });
            OwnContext.Transactions.Add(new Transaction { Category = "cartolibreria", Store = "Libri belli", Amount = 23.67F, Date = "27 lug, 18:00" });
            OwnContext.Transactions.Add(new Transaction { Category = "Bellezza, profumeria e salute", Store = "Farmacia Ideal", Amount = 14.9F, Date = "12 lug, 18:00" });
            OwnContext.Transactions.Add(new Transaction { Category = "cartolibreria", Store = "Libri belli", Amount = 23.67F, Date = "2 lug, 18:00" });
        }

        /// <summary>
        /// The last two addresses are identical, so the list holds duplicates.
        /// </summary>
        void CreateAddresses()
        {
            OwnContext.Addresses.Add(new AddressType { Address = "Via degli Aldobrandeschi 110, San Valentino in Abruzzo Citeriore" });
            OwnContext.Addresses.Add(new AddressType { Address = "Via degli Alberi, Milano, MI, Italia" });
            OwnContext.Addresses.Add(new AddressType { Address = "Via degli Alberi, Milano, MI, Italia" });

        }
        /// <summary>
        /// ExpirationDate is one year after the moment the page is built. The third account sets
        /// neither CampaignName nor HasCampaign, so both keep their defaults.
        /// </summary>
        void CreateContos()
        {
            OwnContext.Accounts.Add(new DisplayAccount { Name = "Top premium", CampaignName = "Campaga buon Natale Fonte Serena Lorem", HasCampaign = true, Amount = 120.00M,ExpirationDate=DateTime.Now.AddYears(1) });
            OwnContext.Accounts.Add(new DisplayAccount { Name = "Selection", CampaignName = "Campaga buon Natale Fonte Serena Lorem", HasCampaign = true, Amount = 1050.00M, ExpirationDate = DateTime.Now.AddYears(1) });
            OwnContext.Accounts.Add(new DisplayAccount { Name = "Selection easy", Amount = 120.00M , ExpirationDate = DateTime.Now.AddYears(1) });

        }

        #endregion

        void Button_Clicked(object sender, EventArgs e)
        {
            // The null-conditional call means a click does nothing until OnTestPushTapped has been
            // assigned.
            OnTestPushTapped?.Invoke();
        }
        void StopShimmer_Clicked(object sender, EventArgs e)
        {
            // ShimmerContext is set in the constructor even when no placeholders were added. These
            // three handlers throw NullReferenceException only if it is later set to null.
            ShimmerContext.Stop();
        }
        void DestroyShimmer_Clicked(object sender, EventArgs e)
        {
            ShimmerContext.Destroy();
        }
        void StartShimmer_Clicked(object sender, EventArgs e)
        {
            ShimmerContext.Start();
        }
    }
}
