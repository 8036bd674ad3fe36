/*
 * Declares the router's shared presentation state and its public entry points. Presenting or
 * pushing creates the component through ComponentFactory, prepares it with the input, and applies
 * the local catalog when it is a LocalizableElement. It then queues the placement on the main
 * thread and awaits PresentComponentInternal, found by reflection, for the component's result.
 * HandleComponentResult tears the component down afterwards. DispatchResume,
 * UnpresentRootComponent and MakeRoomForDeeplinker walk the same tracked lists to resume, reset or
 * clear what is on screen. Subclasses supply RootComponent and MustTranslateSafeAreaPatch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Extension;
using Veltalix.Forms.Core;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Model;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using NGettext;
using Xamarin.Essentials;
using Xamarin.Forms;
using VueSharp;

namespace Veltalix.Forms
{
    /// <summary>
    /// Veltalix router.
    /// </summary>
    public abstract partial class VeltalixRouter : Router
    {
        #region Properties

        /// <summary>
        /// Supplies the RootLayout and TabContentLayout used for tabs, the tab bar, panels and
        /// fallback pushes.
        /// </summary>
        protected abstract RootComponent RootComponent { get; }

        /// <summary>
        /// Decides whether a new safe-area patch is moved down by the bottom inset.
        /// </summary>
        protected abstract bool MustTranslateSafeAreaPatch();

        protected ComponentFactory ComponentFactory { get; }

        protected CatalogProvider CatalogProvider { get; }

        protected SafeAreaInsetsInfo SafeAreaInsetsInfo { get; }

        protected Tagger Tagger { get; }

        /// <summary>
        /// The component whose page currently is MainPage; null until one is presented and after
        /// UnpresentRootComponent.
        /// </summary>
        protected Component MountedComponent { get; set; } = null;

        protected Component TabBarComponent { get; set; } = null;

        /// <summary>
        /// The last tab presented; its navigation stack takes Tabbed pushes and PopToComponent when
        /// no modal is shown.
        /// </summary>
        protected Component CurrentTabComponent { get; set; } = null;

        /// <summary>
        /// Created lazily by ApplySafeAreaBottomPatch and kept for the router's lifetime.
        /// </summary>
        protected View SafeAreaBottomPatch { get; set; } = null;

        /// <summary>
        /// Set only when the current tab owns a navigation stack and exposes a container.
        /// </summary>
        private AbsoluteLayout CurrentTabRootLayout { get; set; } = null;

        /// <summary>
        /// Panels in presentation order; the last is treated as the topmost.
        /// </summary>
        protected List<Component> RootPanels { get; set; } = new List<Component>();

        protected List<Component> Overlays { get; set; } = new List<Component>();

        /// <summary>
        /// Mirrors the MainPage modal stack; the last entry is the visible modal.
        /// </summary>
        protected List<Component> ComponentsModalStack { get; set; } = new List<Component>();

        /// <summary>
        /// Components pushed into any navigation stack, without duplicates.
        /// </summary>
        protected List<Component> PushedComponents { get; set; } = new List<Component>();

        #endregion

        #region Lifecycle

        /// <summary>
        /// Initializes a new instance of the <see cref="VeltalixRouter"/> class.
        /// </summary>
        /// <param name="componentFactory">Component factory.</param>
        /// <param name="catalogProvider">Catalog provider.</param>
        /// <param name="safeAreaInsetsInfo">Safe area insets info.</param>
        /// <param name="tagger">Tagger.</param>
        public VeltalixRouter(
            ComponentFactory componentFactory,
            CatalogProvider catalogProvider,
            SafeAreaInsetsInfo safeAreaInsetsInfo,
            Tagger tagger)
        {
            this.ComponentFactory = componentFactory;
            this.CatalogProvider = catalogProvider;
            this.SafeAreaInsetsInfo = safeAreaInsetsInfo;
            this.Tagger = tagger;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Presents the component.
        /// </summary>
        /// <returns>The component.</returns>
        /// <param name="input">Input.</param>
        /// <typeparam name="TComponent">The 1st type parameter.</typeparam>
        /// <typeparam name="TState">The 2nd type parameter.</typeparam>
        /// <typeparam name="TResult">The 3rd type parameter.</typeparam>
        public virtual async Task<TResult> PresentComponent<TComponent, TState, TResult>(TState input)
        where TComponent:RoutableComponent<TState,TResult>
        {
            // A new component instance comes from the factory for each call.
            var component = this.ComponentFactory.CreateComponent<TComponent>();

            // Prepared with the input before any localization or placement.
            await component.Prepare(input);

            var localizable = component as LocalizableElement;

            if (localizable != null)
            {
                // The catalog is loaded only for localizable components, and applied before the
                // component is shown.
                var locals = await this.CatalogProvider.GetLocalCatalog();
                localizable.ApplyLocalization(locals);
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Queued, not awaited: placement may happen after PresentComponentInternal has
                // started, and its bool result is discarded.
                this.PresentComponent<TState>(component, input);
            });

            // Picks the first non-public instance method named PresentComponentInternal, closes it
            // over TState and TResult, and awaits the component's result.
            var result = await (Task<TResult>)this.GetType().GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(m => m.Name == "PresentComponentInternal").First().MakeGenericMethod(typeof(TState),typeof(TResult)).Invoke(this, new object[] { component });

            // Teardown starts but is not awaited, so the result is returned while pops may still
            // be animating.
            this.HandleComponentResult(component);

            return result;
        }

        /// <summary>
        /// Pushs the fullscreen component.
        /// </summary>
        /// <returns>The fullscreen component.</returns>
        /// <param name="input">Input.</param>
        /// <typeparam name="TComponent">The 1st type parameter.</typeparam>
        /// <typeparam name="TState">The 2nd type parameter.</typeparam>
        /// <typeparam name="TResult">The 3rd type parameter.</typeparam>
        public virtual async Task<TResult> PushFullScreenComponent<TComponent, TState, TResult>(TState input)
            where TComponent : RoutableComponent<TState, TResult>
        {

            // Follows the same create, prepare and localize steps as PresentComponent.
            var component = this.ComponentFactory.CreateComponent<TComponent>();

            await component.Prepare(input);

            var localizable = component as LocalizableElement;

            if (localizable != null)
            {
                var locals = await this.CatalogProvider.GetLocalCatalog();
                localizable.ApplyLocalization(locals);
            }

            // didPresent is set inside a lambda queued with BeginInvokeOnMainThread, and nothing
            // waits for that lambda. The check is therefore made inside the same lambda, after the
            // push has happened.
            var didPresent = false;

            // A component already tracked is not pushed again, but is still presented for its
            // result.
            if (!this.PushedComponents.Contains(component))
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Always pushes FullScreen, bypassing the type dispatch in PresentComponent.
                    didPresent = this.PushComponent(component, PushMode.FullScreen);

                    if (didPresent)
                    {
                        this.PushedComponents.Add(component);
                    }
                });
            }

            // Awaits the component's result through the same reflective call as PresentComponent.
            var result = await(Task<TResult>)this.GetType().GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Where(m => m.Name == "PresentComponentInternal").First().MakeGenericMethod(typeof(TState), typeof(TResult)).Invoke(this, new object[] { component });

            // HandleComponentResult then pops or untracks the component according to its type.
            this.HandleComponentResult(component);

            return result;
        }
        /// <summary>
        /// On resume call
        /// </summary>
        public async Task DispatchResume() {

            // Resume order: mounted component, current tab, then the topmost content, and finally
            // the tab bar.
            if(this.MountedComponent != null)
            {

                await this.MountedComponent.Resume();

            }

            if (this.CurrentTabComponent!= null)
            {

                await this.CurrentTabComponent.Resume();

            }

            Component toResume = null;

            // The topmost content is the top modal when one exists, otherwise the mounted
            // component.
            if (this.ComponentsModalStack.Any())
            {

                toResume = this.ComponentsModalStack.Last();

            }
            else if (this.MountedComponent != null)
            {

                toResume = this.MountedComponent;

            }

            if(toResume != null)
            {

                var nav = toResume as INavigationStackComponent;

                // Descends to the top of that component's navigation stack. For example, a mounted
                // root with stack [A, B] and no modal resumes B.
                if (nav != null && nav.NavigationStack != null && nav.NavigationStack.Any())
                {

                    toResume = nav.NavigationStack.Last();

                }

            }

            // Skipped when it is the mounted component, which was already resumed above.
            if(toResume != null && toResume != this.MountedComponent)
            {

                await toResume.Resume();

            }

            var tabBar = this.TabBarComponent;

            if (tabBar!=null)
            {

               // The tab bar is resumed last.
               await tabBar.Resume();     

            }


        }


        /// <summary>
        /// Unpresents the root component.
        /// </summary>
        /// <returns>The root component.</returns>
        public virtual Task UnpresentRootComponent()
        {

            // MountedComponent may be null when no component is mounted, so it is checked first.
            this.MountedComponent?.Unpresent();

            // Tab references are cleared, so later pushes fall back to FullScreen.
            this.CurrentTabComponent = null;

            this.TabBarComponent = null;

            this.MountedComponent = null;

            if(this.ComponentsModalStack != null && this.ComponentsModalStack.Any())
            {
                // ToList forces the lazy Select, so Unpresent runs for each modal.
                this.ComponentsModalStack.Select(m => {

                    m.Unpresent();

                    return m;

                }).ToList();
                
            }

            // Replaced with new lists rather than cleared, and the same applies to panels and
            // overlays below.
            this.ComponentsModalStack = new List<Component>();

            if(this.RootPanels != null && this.RootPanels.Any())
            {

                this.RootPanels.Select(p => {

                    p.Unpresent();

                    return p;
                
                }).ToList();

            }

            this.RootPanels = new List<Component>();


            if(this.Overlays != null && this.Overlays.Any())
            {

                this.Overlays.Select(o => {

                    o.Unpresent();

                    return o;
                      
                }).ToList();

            }

            this.Overlays = new List<Component>();

            if (this.PushedComponents != null && this.PushedComponents.Any())
            {

                // Only FullScreen pushes are unpresented; Tabbed ones are dropped from tracking
                // without Unpresent.
                var pushedComponents = this.PushedComponents.Where(p => p is PushableComponent && ((PushableComponent)p).PushMode == PushMode.FullScreen).ToList();

                if (pushedComponents != null && pushedComponents.Any())
                {

                    pushedComponents.Select(m => {

                        m.Unpresent();

                        return m;

                    }).ToList();

                }

            }

            this.PushedComponents = new List<Component>();


            // All work is synchronous, so a completed task is returned.
            return Task.CompletedTask;

        }

        /// <summary>
        /// Makes the room for deeplinker.
        /// </summary>
        /// <returns>The room for deeplinker.</returns>
        public virtual async Task<bool> MakeRoomForDeeplinker()
        {
            // Stays true unless a pop fails or an exception is thrown.
            var madeRoom = true;

            try
            {

                if (this.Overlays != null && this.Overlays.Any())
                {
                    // Overlays, panels and modals are unpresented, but their tracking lists are
                    // left as they are.
                    this.Overlays.Select(o => {

                        o.Unpresent();

                        return o;

                    }).ToList();
                }

                if (this.RootPanels != null && this.RootPanels.Any())
                {

                    this.RootPanels.Select(p => {

                        p.Unpresent();

                        return p;

                    }).ToList();

                }


                if (this.ComponentsModalStack != null && this.ComponentsModalStack.Any())
                {
                    this.ComponentsModalStack.Select(m => {

                        m.Unpresent();

                        return m;

                    }).ToList();
                }


                if (this.PushedComponents != null && this.PushedComponents.Any())
                {
                    // Only FullScreen pushes are popped, without animation, and each one is
                    // unpresented on success.
                    var pushedComponents = this.PushedComponents.Where(p => p is PushableComponent && ((PushableComponent)p).PushMode == PushMode.FullScreen).ToList();

                    if (pushedComponents != null && pushedComponents.Any())
                    {

                        foreach (var pushed in pushedComponents)
                        {


                          if(  await this.PopComponentInternal(pushed, false))
                            {

                                pushed.Unpresent();

                            }
                          else
                            {
                                // A failed pop marks the result false, but the remaining
                                // components are still tried.
                                madeRoom = false;

                            }

                        }
                    }
                }


            }
            catch (System.Exception)
            {
                // Any exception stops the clearing and reports false.
                madeRoom = false;

            }

            return madeRoom;

        }

        #endregion



    }
}
