/*
 * Loads banners for a home carousel, prepares each one for display, and records analytics when a
 * banner is swiped into view or tapped. The intended order is Configure, which stores the parent,
 * tap action, provider and tagger; then Prepare, which stores the state and styles the carousel;
 * then Present. Present fetches banners and gives the carousel either a list or a null list with
 * an Empty or Error state. On a failed or empty load it also removes the carousel from a
 * HomePresenter parent. Swipe and tap handlers both build the same four campaign variables before
 * they call the Tagger.
 */
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.Controls.Core;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Service.Core;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.ViewModel;
using TalvoTia.Xform;
using Xamarin.Forms;
using VueSharp;
using Xamarin.Essentials;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public partial class BannerCarouselSubcomponent : HomeSubcomponent<BannerCarouselConfiguration>
    {
        #region Public methods

        /// <summary>
        /// Present depends on BannersProvider, and the handlers depend on Tagger and
        /// ActOnItemTapped, so this must run before the carousel is presented or used.
        /// </summary>
        public void Configure(
            Component parentComponent, 
            Func<DisplayBanner, Task> actOnItemTapped,
            BannerProvider bannersProvider, Tagger tagger)
        {
            this.ParentComponent = parentComponent;

            this.ActOnItemTapped = actOnItemTapped;
            this.BannersProvider = bannersProvider;

            this.Tagger = tagger;
        }

        /// <summary>
        /// The base Prepare runs first, so the State reads below see the new configuration.
        /// </summary>
        public void Prepare(BannerCarouselConfiguration state, SquidContentView contentElement)
        {
            this.Prepare(state);

            this.ContentElement = contentElement;

            // Only a GenericCarousel gets styled and hooked up; any other content view is stored
            // but left untouched.
            if (this.ContentElement is GenericCarousel bannerCarousel)
            {
                bannerCarousel.ItemTemplate = State.ItemTemplate;

                bannerCarousel.ShimmerPrimaryItemWidth = State.ShimmerPrimaryItemWidth;
                bannerCarousel.ShimmerSecondaryItemWidth = State.ShimmerSecondaryItemWidth;
                bannerCarousel.ShimmerAreaHeight = State.ShimmerAreaHeight;
                bannerCarousel.ShimmerAreaMargin = State.ShimmerAreaMargin;

                bannerCarousel.HeightRequest = State.Height;
                // The carousel itself keeps only the bottom of CarouselMargin, while its left
                // value is applied to the first and last items in Present.
                bannerCarousel.Margin = new Thickness(0, 0, 0, State.CarouselMargin.Bottom);

                // Registers HandleSnapCompleted, which receives the item that becomes visible
                // after a snap.
                bannerCarousel.Configure(this.HandleSnapCompleted);
            }
        }

        public override async Task Present()
        {
            var resultBanners = await this.BannersProvider.GetBanners(this.ParentComponent);

            IEnumerable<DisplayBanner> items = null;

            // This branch is taken only for a completed call with at least one banner; null data
            // or an empty list goes to the else branch.
            if (resultBanners.CallStatus == CallStatus.Completed && resultBanners.Data != null && resultBanners.Data.Count() > 0)
            {
                items = resultBanners.Data.ToDisplayBanners();

                var newState = items != null && items.Count() > 0? ControlState.Loaded : ControlState.Empty;

                var bannersCollection = new ObservableCollection<DisplayBanner>(items);

                if(bannersCollection != null && bannersCollection.Count() > 0)
                {
                    // Select is run only for its side effects on each item, and ToList forces it
                    // to run, because Select alone is lazy.
                    bannersCollection.Select((item, index) =>
                    {
                        var isFirst = index == 0;
                        var isLast = index == bannersCollection.Count() - 1;

                        item.TapCommand = new Command<DisplayBanner>(this.HandleBannerItemTapCommand);

                        // With CarouselMargin.Left 16 and ItemMargin.Right 8, three items get
                        // margins (16,0,8,0), then ItemMargin, then (0,0,16,0). A single item
                        // counts as first, so it gets the first margin.
                        item.CustomMargin = isFirst? new Thickness(State.CarouselMargin.Left, 0, State.ItemMargin.Right, 0) :
                            isLast? new Thickness(0, 0, State.CarouselMargin.Left, 0) : State.ItemMargin;

                        return item;
                    }).ToList();
                }

                // Carousel updates are queued on the main thread, since the control is changed
                // after an awaited provider call.
                if (this.ContentElement is GenericCarousel carousel)
                    MainThread.BeginInvokeOnMainThread(() => carousel.Initialize(bannersCollection, newState));
            }
            else
            {
                if (this.ContentElement is GenericCarousel carousel)
                {
                    // A completed call with no banners maps to Empty, and any other status maps to
                    // Error.
                    var newState = resultBanners.CallStatus == CallStatus.Completed ? ControlState.Empty : ControlState.Error;

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        carousel.Initialize(null, newState);

                        if(this.ParentComponent != null && this.ParentComponent.Presenter != null)
                        {
                            if (this.ParentComponent.Presenter is Ux.HomePresenter homePresenter)
                            {
                                // If the parent's presenter is a HomePresenter, the carousel is
                                // removed from it, so an empty or failed banner section takes no
                                // space on the home screen.
                                homePresenter.RemoveChildren(carousel);
                            }
                        }
                    });
                }
            }
        }

        #endregion

        #region Overrides

        internal override SquidContentView HeadlineElement { get; set; }
        internal override MaterialLoadingError ErrorElement { get; set; }
        internal override SquidContentView ContentElement { get; set; }

        #endregion

        #region Private methods

        /// <summary>
        /// Nothing is tagged unless the snapped item is a DisplayBanner.
        /// </summary>
        private void HandleSnapCompleted(object visibleItem)
        {
            if (visibleItem is DisplayBanner visibleBanner)
            {
                var extraParams = new List<BannerTagData>();

                extraParams.Add(new BannerTagData()
                {
                    Value = visibleBanner.Id,
                    Definition = new BannerTaggingCampaignIdDefinition()
                });

                extraParams.Add(new BannerTagData()
                {
                    Value = visibleBanner.Body,
                    Definition = new BannerTaggingCampaignContentDefinition()
                });

                extraParams.Add(new BannerTagData()
                {
                    Value = "banner",
                    Definition = new BannerTaggingCampaignMediumDefinition()
                });

                extraParams.Add(new BannerTagData()
                {
                    Value = visibleBanner.Title,
                    Definition = new BannerTaggingCampaignNameDefinition()
                });

                // The event label is the banner title in lower case, e.g. "Summer Sale" becomes
                // "summer sale".
                var swipeBannersTaggingEventDefinition = new TaggingEventDefinition(
                    new[] { "action", "internal_campaign_view" },
                    "swipe banners", "home", $"{visibleBanner?.Title.ToLower()}"
                );

                this.Tagger.TagEvent(
                    swipeBannersTaggingEventDefinition, this.ParentComponent, this,
                    extraParams);
            }
        }

        /// <summary>
        /// This is async void because a Command invokes it, so the caller never awaits it.
        /// </summary>
        private async void HandleBannerItemTapCommand(DisplayBanner tappedItem)
        {
            if (this.IsActing)
                return;

            var extraParams = new List<BannerTagData>();

            extraParams.Add(new BannerTagData() { 
                Value = tappedItem.Id,
                Definition = new BannerTaggingCampaignIdDefinition() 
            });

            extraParams.Add(new BannerTagData() { 
                Value = tappedItem.Body, 
                Definition = new BannerTaggingCampaignContentDefinition() 
            });

            extraParams.Add(new BannerTagData() { 
                Value = "banner", 
                Definition = new BannerTaggingCampaignMediumDefinition()
            });

            extraParams.Add(new BannerTagData() { 
                Value = tappedItem.Title, 
                Definition = new BannerTaggingCampaignNameDefinition()
            });
 
            // The label joins the title and the lower-cased Id, e.g. Title "Promo" and Id "AB1"
            // give "home_banner_Promo_ab1".
            var bannerClickTaggingEventDefinition = new TaggingEventDefinition(new[] 
            {
                "action", "internal_campaign_click"
            },
            "tap", "home", $"home_banner_{tappedItem.Title}_{tappedItem.Id.ToLower()}");

            this.Tagger.TagEvent(
                bannerClickTaggingEventDefinition, this.ParentComponent, this,
                extraParams);

            // The flag is set only after tagging, so a repeated tap arriving during tagging is not
            // blocked.
            this.IsActing = true;

            try
            {
                if (this.ActOnItemTapped != null)
                    await this.ActOnItemTapped.Invoke(tappedItem);
            }
            finally
            {
                // The finally block resets the flag even if the tap action throws, so later taps
                // are not blocked for good.
                this.IsActing = false;
            }
        }

        #endregion

        #region Properties

        // Handlers...
        private Func<DisplayBanner, Task> ActOnItemTapped { get; set; }

        /// <summary>
        /// Guards against running ActOnItemTapped twice at once; it is true only while that action
        /// is awaited.
        /// </summary>
        private bool IsActing { get; set; } = false;

        // Providers...
        private BannerProvider BannersProvider { get; set; }

        // Services...
        private Tagger Tagger { get; set; }

        #endregion

        /// <summary>
        /// Each definition gives the variable name under which a BannerTagData value is reported,
        /// and both handlers attach all four.
        /// </summary>
        public class BannerTaggingCampaignIdDefinition : TaggingVariableDefinition
        {
            public string VariableName => "internal_campaign_id";
        }

        public class BannerTaggingCampaignContentDefinition : TaggingVariableDefinition
        {
            public string VariableName => "internal_campaign_content";
        }

        public class BannerTaggingCampaignMediumDefinition : TaggingVariableDefinition
        {
            public string VariableName => "internal_campaign_medium";
        }

        public class BannerTaggingCampaignNameDefinition : TaggingVariableDefinition
        {
            public string VariableName => "internal_campaign_name";
        }
    }
}
