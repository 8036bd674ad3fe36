/*
 * Extends the base router with this app's tab and overlay behaviour, and exposes the root
 * component's layouts, the tab bar, the bottom patch and the current components to callers. The
 * root component comes from the component factory and drives most decisions: its tab content
 * layout holds tab presenters, and its root layout is one possible host for overlays. Before Home,
 * Profile or Transactions is presented, a Store presenter sitting in the tab content layout has
 * its retailer selection cleared. Subcomponents are prepared and localized off the UI path, then
 * attached to or detached from a layout chosen by their parent component through the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using TalvoTia.Vue.StoreSubcomponents;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalvoTia.Vue {
    public class TalvoTiaRouter : VeltalixRouter {
    
        public TalvoTiaRouter(ComponentFactory componentFactory, CatalogProvider catalogProvider, SafeAreaInsetsInfo safeAreaInsetsInfo, Tagger tagger) : base(componentFactory, catalogProvider, safeAreaInsetsInfo, tagger) {}
    
        /// <summary>
        /// The factory is asked for the root component on every read; nothing is cached in this
        /// class.
        /// </summary>
        protected override RootComponent RootComponent {
            get => this.ComponentFactory.CreateComponent<TalvoTiaRootComponent>();
        }
        public TabBarPresenter TabBar {
            get { 
                // Returns null when there is no root component, no root layout, or no
                // TabBarPresenter among its children; otherwise returns the first such child, so
                // any later tab bar presenter is ignored.
                if (this.RootComponent == null || this.RootComponent.RootLayout == null || !this.RootComponent.RootLayout.Children.Any((child) => child is TabBarPresenter)) return null;
                return this.RootComponent.RootLayout.Children.First((child) => child is TabBarPresenter) as TabBarPresenter;
            }
        }
        
        public AbsoluteLayout RootLayout {
            get => this.RootComponent?.RootLayout;
        }
        
        public View BottomPatch {
            get => this.SafeAreaBottomPatch;
        }
        
        public Component CurrentTcTabComponent {
            get => this.CurrentTabComponent;
        }
        
        public Component CurrentTcMountedComponent {
            get => this.MountedComponent;
        }
        
        /// <summary>
        /// For the three tab components only, the store's retailer selection is reset with
        /// SelectRetailer(null, false) when the store presenter is currently a child of the tab
        /// content layout. The reset goes through MainThread.BeginInvokeOnMainThread, so off the
        /// main thread it can run after the base presentation has started. The base result is
        /// returned unchanged.
        /// </summary>
        protected override bool PresentComponent<TState>(Component component, TState input) {
            if (component is HomeComponent || component is ProfileComponent || component is TransactionsComponent) {
                var storeComponent = this.ComponentFactory.CreateComponent<StoreComponent>();
                var storePresenter = (storeComponent.Presenter as Layout);
                var supportLayout = this.RootComponent.TabContentLayout;
                if (storeComponent != null && supportLayout != null && storePresenter != null && supportLayout.Children.Contains(storePresenter)) {
                    MainThread.BeginInvokeOnMainThread(() => {
                        storeComponent.SelectRetailer(null, false);
                    });
                }
            }
            
            return base.PresentComponent(component, input);
        }
        
        /// <summary>
        /// Only when the root component is the mounted one are Home, Transactions, Profile, Store
        /// and the tab bar unpresented, in that order, before the base call; in every other case it
        /// goes straight to the base.
        /// </summary>
        public override Task UnpresentRootComponent() {
            if (this.MountedComponent is RootComponent) {
                var homeComponent = this.ComponentFactory.CreateComponent<HomeComponent>();
                var profileComponent = this.ComponentFactory.CreateComponent<ProfileComponent>();
                var transactionsComponent = this.ComponentFactory.CreateComponent<TransactionsComponent>();
                var storeComponent = this.ComponentFactory.CreateComponent<StoreComponent>();
                var talvoTiaTabBarComponent = this.ComponentFactory.CreateComponent<TalvoTiaTabBarComponent>();
                
                homeComponent.Unpresent();
                transactionsComponent.Unpresent();
                profileComponent.Unpresent();
                storeComponent.Unpresent();
                talvoTiaTabBarComponent.Unpresent();
            }
            return base.UnpresentRootComponent();
        }
        
        /// <summary>
        /// Returns true unconditionally, opting into the base router's safe area patch translation.
        /// </summary>
        protected override bool MustTranslateSafeAreaPatch() {
            return true;
        }
        
        /// <summary>
        /// Presenters that are not a Layout are ignored. When the root component has no presenter
        /// yet it is prepared first, before the main-thread block reads its tab content layout.
        /// </summary>
        public async Task EnrollTabPresenter(Presenter tabPresenter) {
            if (!(tabPresenter is Layout layout)) return;
            if (this.RootComponent.Presenter == null) {
                await this.RootComponent.Prepare(true);
            }
            MainThread.BeginInvokeOnMainThread(() => {
                var supportLayout = this.RootComponent.TabContentLayout;
                // The Contains check keeps a repeated enrollment of the same layout from adding it
                // twice; a missing tab content layout skips the insertion.
                if (supportLayout != null && !supportLayout.Children.Contains(layout)) {
                    // The presenter starts hidden at opacity 0 and fills the whole layout through
                    // proportional bounds (0, 0, 1, 1) under AbsoluteLayoutFlags.All. Index 0
                    // places it beneath every existing child.
                    layout.Opacity = 0;
                    AbsoluteLayout.SetLayoutFlags(layout, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(layout, new Rectangle(0, 0, 1, 1));
                    supportLayout.Children.Insert(0, layout);
                }
            });
        }

        /// <summary>
        /// Prepare is awaited and, for a LocalizableElement, the local catalog is applied before
        /// any attachment. Xamarin.Essentials runs the attach action at once when already on the
        /// main thread; otherwise it is queued and can run after Present has begun.
        /// </summary>
        public async Task PresentSubcomponent<TSC, TC>() where TSC : RoutableSubcomponent where TC : Component {
            TSC subcomponent = this.ComponentFactory.CreateSubcomponent<TSC>();
            TC parentComponent = this.ComponentFactory.CreateComponent<TC>();

            await subcomponent.Prepare();

            if (subcomponent is LocalizableElement localizableComponent) {
                var catalog = await this.CatalogProvider.GetLocalCatalog();
                localizableComponent.ApplyLocalization(catalog);
            }

            MainThread.BeginInvokeOnMainThread(() => this.PresentSubcomponentInternal(subcomponent, parentComponent));
            await subcomponent.Present();
        }
        
        /// <summary>
        /// The UI detach is queued on the main thread; the view leaves at once, animated or not.
        /// </summary>
        public Task DismissSubcomponent<TSC, TC>(bool animated) where TSC : RoutableSubcomponent where TC : Component {
            TSC subcomponent = this.ComponentFactory.CreateSubcomponent<TSC>();
            TC parentComponent = this.ComponentFactory.CreateComponent<TC>();

            // The returned task is already complete, so awaiting callers do not wait for the
            // removal to happen.
            MainThread.BeginInvokeOnMainThread(() => this.DismissSubcomponentInternal(subcomponent, parentComponent));
            return Task.CompletedTask;
        }

        public bool IsRootComponentMounted() {
            return this.MountedComponent is RootComponent;
        }
        
        /// <summary>
        /// Only views of an OnlineServicesSubcomponent are removed. A RootComponent parent selects
        /// its root layout and a StoreComponent parent its store root layout; the store check runs
        /// second, so it wins if both match. Any other parent leaves targetLayout null and nothing
        /// changes.
        /// </summary>
        void DismissSubcomponentInternal(Subcomponent subcomponent, Component parentComponent) {
            var presenter = subcomponent.Presenter;
            if (presenter != null) {
                if (presenter is View view && subcomponent is OnlineServicesSubcomponent) {
                    AbsoluteLayout targetLayout = null;
                    if (parentComponent is RootComponent rootComponent) {
                        targetLayout = rootComponent.RootLayout;
                    }
                    if (parentComponent is StoreComponent storeComponent) {
                        targetLayout = storeComponent.StoreRootLayout;
                    }
                    if (targetLayout != null && targetLayout.Children.Contains(view)) {
                        targetLayout.Children.Remove(view);
                    }
                }
            }
        }

        void PresentSubcomponentInternal(Subcomponent subcomponent, Component parentComponent) {
            // The parent is assigned before any check, so it is set even when the presenter is
            // null or no branch below matches.
            subcomponent.ParentComponent = parentComponent;
            var presenter = subcomponent.Presenter;
            if (presenter != null) {
                if (presenter is View view) {
                    if (subcomponent is OnlineServicesSubcomponent) {
                        var mounted = false;
                        AbsoluteLayout targetLayout = null;
                        if (parentComponent is RootComponent rootComponent) {
                            targetLayout = rootComponent.RootLayout;
                        }
                        if (parentComponent is StoreComponent storeComponent) {
                            targetLayout = storeComponent.StoreRootLayout;
                        }
                        if (targetLayout != null) {
                            // A view already in the layout is raised to the top instead of added
                            // again, so presenting twice brings it forward without a duplicate
                            // child.
                            if (!targetLayout.Children.Contains(view)) {
                                targetLayout.Children.Add(view, bounds: new Rectangle(x: 0, y: 0, width: 1, height: 1), flags: AbsoluteLayoutFlags.All);                                
                            } else {
                                targetLayout.RaiseChild(view);                                
                            }
                            mounted = true;
                        }
                        // Page-view tagging happens only after the view is actually in a layout
                        // and the subcomponent is Taggable.
                        if (mounted && subcomponent is Taggable) {
                            this.Tagger.TagPageView(parentComponent, subcomponent);
                        }
                    } else if (subcomponent is TalvoTiaMapStoreResultsPanelSubcomponent panelSubcomponent) {
                        AbsoluteLayout containerLayout = null;
                        // The results panel goes into the map container root when the parent is a
                        // StoreComponent with a MapContainerPresenter, and into the router's root
                        // layout otherwise. The tab bar passed to Mount can be null.
                        if (parentComponent is StoreComponent storeComponent && storeComponent.Presenter is MapContainerPresenter mapPresenter) {
                            containerLayout = mapPresenter.ContainerRoot;
                        }
                        if (containerLayout == null) {
                            containerLayout = this.RootLayout;
                        }
                        if (containerLayout != null) {
                            panelSubcomponent.Mount(containerLayout, this.TabBar, this.BottomPatch, true);
                        }
                    } 
                }
            }
        }
    }
}
