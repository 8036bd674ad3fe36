/*
 * Drives a draggable map results panel with three steps (Collapsed, Normal and Expanded) and
 * relays between its presenter and callbacks supplied from outside. Configure hooks the
 * presenter's retailer, filter, close and retry events to private handlers, and each handler
 * invokes the matching callback set by ConfigureExternal if one is set. Initialize builds
 * categories from the store on a background task and hands them to the presenter on the main
 * thread. Step names are the PanelVisualState enum names, so OnStepChanged and
 * IsDraggableHitRegion parse a step's name back into a state to decide dragging behaviour. Most
 * public methods forward to the presenter and do nothing when it is not a
 * MapStoreResultsPanelContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Ux;
using TalvoTia.Ux.PanelsControls;
using TalvoTia.Xform;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalvoTia.Vue
{
    public class TalvoTiaMapStoreResultsPanelSubcomponent : PanelContentSubcomponent, Taggable
    {
        private Router Router { get; }
        private LocaleProvider LocaleProvider { get; }
        private TalvoTiaStore Store { get; }
        private EntityTranslator EntityTranslator { get; }
        private Iconography Iconography { get; }
        
        /// <summary>
        /// Null when the injected router is not a TalvoTiaRouter; the tab bar height then counts as
        /// zero.
        /// </summary>
        private TalvoTiaRouter TalvoTiaRouter => Router as TalvoTiaRouter;

        /// <summary>
        /// External callbacks stay null until ConfigureExternal runs; the handlers and
        /// OnStepChanged check for null before invoking them.
        /// </summary>
        private Action<MapStoreResultsPanelContent.PanelVisualState> ActOnPanelStateChanged { get; set; }
        private Action ActOnExpandedPanelCloseTapped { get; set; }
        private Action<GeolocalizableEntity> ActOnRetailerTapped { get; set; }
        private Func<IEnumerable<DisplayCategory>, Task> ActOnFilterSelectionChanged { get; set; }
        private Func<Task> ActOnRetry { get; set; }

        /// <summary>
        /// Null when the base presenter is of another type, which is why every call through it uses
        /// the null-conditional operator.
        /// </summary>
        private MapStoreResultsPanelContent StoreResultsPresenter => Presenter as MapStoreResultsPanelContent;

        public TalvoTiaMapStoreResultsPanelSubcomponent(Router router, LocaleProvider localeProvider, EntityTranslator entityTranslator, Iconography iconography, TalvoTiaStore store)
        {
            Router = router;
            LocaleProvider = localeProvider;
            EntityTranslator = entityTranslator;
            Iconography = iconography;
            Store = store;
        }

        protected override Presenter CreatePanelContentPresenter()
        {
            return new MapStoreResultsPanelContent();
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        protected override void Configure()
        {
            base.Configure();

            // The handlers are passed positionally in the order retailer, filter, close, retry.
            // The collapsed view starts with Update(false), and Update(retailers) later switches
            // it with true.
            StoreResultsPresenter?.Configure(HandleRetailerTapped, HandleFilterSelectionChanged, HandleExpandedPanelCloseTapped, HandleRetry);
            CollapsedView?.Update(false);
        }

        protected override Task Initialize()
        {
            // Not awaited, so Initialize returns at once and the categories reach the presenter
            // later. The presenter call is posted to the main thread because the work runs on a
            // pool thread.
            Task.Run(async () =>
            {
                var lang = await LocaleProvider.GetTwoLetterIsoLanguageName();

                var displayCategories = Store.State.TcContextState.Categories.ToDisplayCategories(EntityTranslator, Iconography, lang);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    StoreResultsPresenter?.Initialize(displayCategories);
                });
            });
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Collapsed accepts drags only on the drag region, Normal also on the list, and Expanded
        /// never. With no current step, no hit region or a step name that is not a
        /// PanelVisualState, the result is false.
        /// </summary>
        protected override bool IsDraggableHitRegion(Point hitPoint)
        {
            var hitRegion = StoreResultsPresenter?.GetHitRegion(hitPoint);

            if (CurrentStep.HasValue && hitRegion.HasValue)
            {
                var panelStep = CurrentStep.Value;

                if (Enum.TryParse(panelStep.Name, out MapStoreResultsPanelContent.PanelVisualState visualState))
                {
                    switch (visualState)
                    {
                        case MapStoreResultsPanelContent.PanelVisualState.Collapsed:
                            return hitRegion == MapStoreResultsPanelContent.PanelVisualComponents.DragRegion;
                        case MapStoreResultsPanelContent.PanelVisualState.Normal:
                            return hitRegion == MapStoreResultsPanelContent.PanelVisualComponents.DragRegion || hitRegion == MapStoreResultsPanelContent.PanelVisualComponents.List;
                        case MapStoreResultsPanelContent.PanelVisualState.Expanded:
                            return false;
                    }
                }
            }

            return false;
        }

        protected override View CreateBackdrop()
        {
            return new BoxView()
            {
                Color = (Color)Application.Current.Resources["black"],
                Opacity = 0.9
            };
        }

        protected override CollapsedPanelPresenter CreateCollapsedViewPresenter()
        {
            return new MapStorePanelCollapsedPanelPresenter();
        }

        protected override PanelConfiguration CreatePanelConfiguration()
        {
            var panelSteps = new List<PanelStep>();

            const bool showCollapsedView = true;

            var numberOfBorders = showCollapsedView ? 2 : 1;

            // Counts as zero when there is no TalvoTiaRouter, no tab bar, or a tab bar whose
            // height is not yet positive.
            var tabBarHeight = TalvoTiaRouter?.TabBar != null && TalvoTiaRouter.TabBar.Height > 0
                ? TalvoTiaRouter.TabBar.Height
                : 0;

            var collapsedStep = new PanelStep(MapStoreResultsPanelContent.PanelVisualState.Collapsed.ToString(), 58);

            var normalStep = new PanelStep(MapStoreResultsPanelContent.PanelVisualState.Normal.ToString(), 220);

            var displayInfo = DeviceDisplay.MainDisplayInfo;

            // Space kept free above the expanded panel: 56 plus the tab bar height per border,
            // with 2 borders while the collapsed view is shown. A tab bar of 50 gives 56 + 100 =
            // 156.
            var enoughRoomForVisibleLocationIcon = 56 + (tabBarHeight * numberOfBorders);

            // Screen height is converted from pixels to device-independent units before
            // subtracting the reserve. For example, 2400 px at density 3 gives 800, and 800 − 156
            // leaves 644, which the cast truncates.
            var height = displayInfo.Height / displayInfo.Density - enoughRoomForVisibleLocationIcon;

            var expandedStep = new PanelStep(MapStoreResultsPanelContent.PanelVisualState.Expanded.ToString(), (int) height);

            panelSteps.Add(collapsedStep);
            panelSteps.Add(normalStep);
            panelSteps.Add(expandedStep);

            // The panel opens in Collapsed because that step is added first. The same value is
            // passed to the configuration as its initial step.
            CurrentStep = panelSteps.First();

            // The command built from OnCollapsedViewClickCommand is what runs when the collapsed
            // view is tapped.
            var panelConfiguration = new PanelConfiguration
            (
                panelSteps,
                CurrentStep,
                true,
                true,
                null,
                new Command(OnCollapsedViewClickCommand),
                null,
                showCollapsedView,
                false,
                false,
                0.9,
                250
            );

            return panelConfiguration;
        }

        protected override Task OnBackdropTapped()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Expanded turns dragging off and every other step turns it back on. A step name that does
        /// not parse is ignored completely, including the callback. The external callback fires
        /// before the presenter updates.
        /// </summary>
        protected override void OnStepChanged(PanelStep? oldStep, PanelStep newStep)
        {
            if (Enum.TryParse(newStep.Name, out MapStoreResultsPanelContent.PanelVisualState visualState))
            {
                if (visualState == MapStoreResultsPanelContent.PanelVisualState.Expanded)
                {
                    DisableDragging();
                }
                else
                {
                    EnableDragging();
                }

                ActOnPanelStateChanged?.Invoke(visualState);

                StoreResultsPresenter?.Update(visualState);
            }
        }

        /// <summary>
        /// Awaits the external retry callback so that the presenter's retry task finishes only
        /// after it does.
        /// </summary>
        private async Task HandleRetry()
        {
            if (ActOnRetry != null)
            {
                await ActOnRetry.Invoke();
            }
        }

        private async Task HandleFilterSelectionChanged(IEnumerable<DisplayCategory> categories)
        {
            if (ActOnFilterSelectionChanged != null)
            {
                await ActOnFilterSelectionChanged.Invoke(categories);
            }
        }

        private void HandleRetailerTapped(GeolocalizableEntity entity)
        {
            ActOnRetailerTapped?.Invoke(entity);
        }

        /// <summary>
        /// Moves to the second step (Normal, by the order in CreatePanelConfiguration) over 150 ms.
        /// It does this only when the collapsed view stands in for the first step.
        /// </summary>
        private async void OnCollapsedViewClickCommand()
        {
            if (PanelConfiguration.UseCollapsedViewForFirstStep)
            {
                if (PanelConfiguration.Steps.Count >= 2)
                {
                    await MovePanel(PanelConfiguration.Steps[1], 150);
                }
            }
        }

        /// <summary>
        /// The external callback runs before the panel drops back to the second step, Normal.
        /// </summary>
        private async void HandleExpandedPanelCloseTapped()
        {
            ActOnExpandedPanelCloseTapped?.Invoke();

            if (PanelConfiguration.Steps.Count >= 2)
            {
                await MovePanel(PanelConfiguration.Steps[1], 150);
            }
        }

        public async Task Resume(uint animationDuration = 150U)
        {
            await ResumePanelStep(animationDuration);
        }

        public async Task Hide(uint animationDuration = 150U)
        {
            await HidePanel(animationDuration);
        }

        public void ConfigureExternal(Action<GeolocalizableEntity> actOnRetailerTapped, Func<IEnumerable<DisplayCategory>, Task> actOnFilterSelectionChanged, Action<MapStoreResultsPanelContent.PanelVisualState> actOnPanelStateChanged, Action actOnExpandedPanelCloseTapped, Func<Task> actOnRetry)
        {
            ActOnPanelStateChanged = actOnPanelStateChanged;
            ActOnExpandedPanelCloseTapped = actOnExpandedPanelCloseTapped;
            ActOnRetailerTapped = actOnRetailerTapped;
            ActOnFilterSelectionChanged = actOnFilterSelectionChanged;
            ActOnRetry = actOnRetry;
        }

        public void Initialize(IEnumerable<DisplayCategory> categories)
        {
            StoreResultsPresenter?.Initialize(categories);
        }

        /// <summary>
        /// Marks the collapsed view with true before passing the retailers to the presenter.
        /// </summary>
        public void Update(IEnumerable<DisplayRetailer> retailers)
        {
            CollapsedView?.Update(true);
            StoreResultsPresenter?.Update(retailers);
        }

        internal void Update(ActivityState activityState)
        {
            StoreResultsPresenter?.Update(activityState);
        }

        internal void ClearRetailers()
        {
            StoreResultsPresenter?.ClearRetailers();
        }

        /// <summary>
        /// Returns null when the presenter is missing.
        /// </summary>
        public IEnumerable<DisplayCategory> GetCurrentFilters()
        {
            return StoreResultsPresenter?.GetCurrentFilters();
        }

        public void ResetFilters()
        {
            StoreResultsPresenter?.ResetFilters();
        }

        public void PresentCloseRegion(uint animationDuration = 150U)
        {
            StoreResultsPresenter?.PresentCloseRegion(animationDuration);
        }

        public void DismissCloseRegion(uint animationDuration = 150U)
        {
            StoreResultsPresenter?.DismissCloseRegion(animationDuration);
        }

        /// <summary>
        /// Always passes true as the presenter's second argument.
        /// </summary>
        public void ScrollToTop(bool animated = true)
        {
            StoreResultsPresenter?.ScrollToTop(animated, true);
        }

        /// <summary>
        /// The steps are cast to nullable so that FirstOrDefault yields null, rather than a default
        /// PanelStep, when no step is named Normal. In that case, or with fewer than two steps, the
        /// panel does not move.
        /// </summary>
        public async Task Open(uint animationDuration = 150U)
        {
            if (PanelSteps.Any() && PanelSteps.Count() >= 2)
            {
                var nextStep = PanelSteps
                    .Where(p => p.Name == MapStoreResultsPanelContent.PanelVisualState.Normal.ToString())
                    .Cast<PanelStep?>()
                    .FirstOrDefault();

                if (nextStep.HasValue)
                {
                    await MovePanel(nextStep.Value, animationDuration);
                }
            }
        }

        /// <summary>
        /// Supplies no tagging data for any variable.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            return null;
        }
    }
}
