/*
 * Places each component on the Xamarin.Forms surface that fits its kind, then tracks and later
 * removes it. Root-like components replace Application.Current.MainPage. Tabs and the tab bar go
 * into the root component's layouts. Pushable components slide into the AbsoluteLayout of
 * whichever navigation stack is active. Modal components go on the MainPage modal stack, and
 * overlays, panels and auto-connect views are added to host layouts. PresentComponent records
 * every placement in the router's shared lists and properties (Overlays, RootPanels,
 * PushedComponents, ComponentsModalStack, MountedComponent, CurrentTabComponent,
 * CurrentTabRootLayout), and HandleComponentResult reads the same state to undo it. A white
 * safe-area bottom patch is raised above the root layout around each presentation.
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
using Veltalix.Model.Core;
using Flurl;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    public partial class VeltalixRouter
    {
        /// <summary>
        /// Handles the component result.
        /// </summary>
        /// <param name="component">Component.</param>
        protected virtual async void HandleComponentResult(Component component)
        {

            // Runs once a component has produced its result. Being async void, it cannot be
            // awaited, so callers continue while any pop is still animating. Only the first
            // matching branch runs, so the order of these checks decides which teardown a
            // component gets. Every path ends by disposing the component, after any awaited pop
            // has finished.
            if(component.IsSubclassOfRawGeneric(typeof(OverlayComponent<,>)))
            {

                // The overlay view is taken off its host layout before the component is dropped
                // from the tracked Overlays list.
                this.DismissOverlayComponent(component);

                if(this.Overlays.Contains(component))
                {

                    this.Overlays.Remove(component);

                }
                  
            }
            else if (component.IsSubclassOfRawGeneric(typeof(PanelContentComponent<,>)))
            {

                // A panel presented again while shown is tracked once, so only its first result
                // dismisses it.
                if(this.RootPanels.Contains(component))
                {

                    // Removes the backdrop, container, collapsed view and presenter from the root
                    // layout; this runs only for a panel still tracked in RootPanels.
                    this.DismissPanelComponent(component);

                    this.RootPanels.Remove(component);

                }


            }
            else if (component.IsSubclassOfRawGeneric(typeof(VeltalixWebViewPushableComponent<,>)))
            {

                // The animated pop searches the mounted, root, top modal and current tab
                // navigation stacks; only when one of them held the component is it also dropped
                // from PushedComponents.
                if(await this.PopComponentInternal(component))
                {
                    if(this.PushedComponents.Contains(component))
                    {
                        this.PushedComponents.Remove(component);

                    }

                }


            }
            else if (component.IsSubclassOfRawGeneric(typeof(PushableComponent<,>)))
            {

                // For other pushables only the tracking list is updated here; the layout stays
                // wherever it was pushed.
                if (this.PushedComponents.Contains(component))
                {
                    this.PushedComponents.Remove(component);

                }


            }
            else if (component.IsSubclassOfRawGeneric(typeof(VeltalixWebViewModalComponent<,>)))
            {

                // Pops only when this component is the last entry of ComponentsModalStack;
                // otherwise nothing happens before disposal.
                await this.PopModalComponentInternal(component);


            }
            else if (component.IsSubclassOfRawGeneric(typeof(ModalPageComponent<,>)))
            {

                // Same top-of-stack rule as the web view modal branch above.
                await this.PopModalComponentInternal(component);

            }
            else if(component is VeltalixAutoconnectComponent)
            {
                // Looks for the container that actually holds the auto-connect view and removes it
                // from there, if one is found.
                this.RemoveAutoConnectComponent(component);
                
            }

            ((IDisposable)component).Dispose();
        }

        /// <summary>
        /// Presents the component.
        /// </summary>
        /// <returns><c>true</c>, if component was presented, <c>false</c> otherwise.</returns>
        /// <param name="component">Component.</param>
        /// <param name="input">Input.</param>
        /// <typeparam name="TState">The 1st type parameter.</typeparam>
        protected virtual bool PresentComponent<TState>(Component component, TState input)
        {


            //applying the safe area bottom patch on the previous mounted component
            if(this.MountedComponent is RootComponent mountedRoot)
            {

                // Raises the patch on the outgoing root layout before MainPage or its children
                // change, so that layout keeps the patch on top.
                this.ApplySafeAreaBottomPatch(mountedRoot.RootLayout);

            }



            // Stays false when no branch matches the component's type, or when a push finds no
            // container.
            var result = false;

            if (component is RootComponent rootComponent)
            {

                // The root's container page becomes the app's MainPage, and later pushes, panels
                // and overlays use this root's layouts.
                Application.Current.MainPage = rootComponent.ContainerPage;

                this.MountedComponent = rootComponent;

                result = true;

            }
            else if (component is TabBarComponent)
            {

                // Adds the tab bar view to the root layout. Keeping it in TabBarComponent is what
                // lets GetPushMode choose Tabbed pushes.
                this.PresentTabBarComponent(component);

                this.TabBarComponent = component;

                result = true;

            }
            else if (component.IsSubclassOfRawGeneric(typeof(TabComponent<>)))
            {

                // Tabs are never removed by this router; the new tab is shown in the root's tab
                // content and the earlier ones are hidden there.
                this.PresentTabComponent(component);

                // Presenting a tab always counts as success; the visual work is queued on the main
                // thread.
                result = true;


            }
            else if (component.IsSubclassOfRawGeneric(typeof(PanelContentComponent<,>)))
            {

                // Mounting is queued on the main thread and happens only for FormsPanelContent
                // instances, but the component is tracked either way.
                this.PresentPanelComponent(component);

                // Keeps RootPanels free of duplicates; the last entry is read by
                // GetForemostOverlayHost as the topmost panel.
                if(!this.RootPanels.Contains(component))
                {

                    this.RootPanels.Add(component);

                }

                result = true;

            }
            else if (component.IsSubclassOfRawGeneric(typeof(OverlayComponent<,>)))
            {

                // Throws when no overlay host can be found, so the component is then never added
                // to Overlays.
                this.PresentOverlayComponent(component);

                if(!this.Overlays.Contains(component))
                {
                    // Keeps Overlays free of duplicates when the same overlay instance is
                    // presented again; the host layout is then only raised.
                    this.Overlays.Add(component);

                }

                result = true;

            }
            else if (component.IsSubclassOfRawGeneric(typeof(PushableComponent<,>)))
            {

                // The push mode is Tabbed only while both a tab bar and a current tab exist;
                // otherwise it is FullScreen.
                result = this.PushComponent(component, this.GetPushMode());

                if(result)
                {
                    if(!this.PushedComponents.Contains(component))
                    {

                        // Recorded only after a successful push, so PushedComponents holds just
                        // components that sit in some navigation stack.
                        this.PushedComponents.Add(component);
                    }
                }

            }
            else if (component.IsSubclassOfRawGeneric(typeof(VeltalixWebViewPushableComponent<,>)))
            {

                // Web view pushables always use FullScreen. They reach this branch only if they do
                // not also match PushableComponent<,>, which is tested first.
                result = this.PushComponent(component,PushMode.FullScreen);

                if(result)
                {

                    if(!this.PushedComponents.Contains(component))
                    {

                        this.PushedComponents.Add(component);

                    }

                }

            }
            else if (component.IsSubclassOfRawGeneric(typeof(VeltalixWebViewModalComponent<,>)))
            {

                //WebView o contenuto non viene refreshato a causa del tap carries more touch event di Forms , mi è capitato su WebView Android , fix : per uscire da questa wv 
                //torniamo un true senza aggiorare la Component stack della MainPage (ovvero non mettiamo una modale in stack e dalla modale non e possibile ne tornare indietro ne aprire nuove modali)
                if (this.ComponentsModalStack != null && this.ComponentsModalStack.Any() && this.ComponentsModalStack.Contains(component))
                {

                    // Returns true without pushing, so the same modal instance is never on the
                    // MainPage modal stack twice.
                    return true;

                }

                // The modal push is not awaited. The component is added to ComponentsModalStack
                // right away and becomes the top for later pushes and pops.
                Application.Current.MainPage.Navigation.PushModalAsync(component.Presenter as Page);

                if (!this.ComponentsModalStack.Contains(component))
                {

                    // ComponentsModalStack mirrors MainPage.Navigation.ModalStack; its last entry
                    // is treated as the visible modal.
                    this.ComponentsModalStack.Add(component);



                }
               

                // Reports success as soon as the push has been started.
                result = true;

            }
            else if (component.IsSubclassOfRawGeneric(typeof(VeltalixWebViewMountableComponent<,>)))
            {

                // Mountable web views replace MainPage with their own page and become the mounted
                // component.
                Application.Current.MainPage = component.Presenter as Page;

                this.MountedComponent = component;

                result = true;

            }
            else if (component is VeltalixAutoconnectComponent)
            {

                // The auto-connect view is added invisibly behind the current content;
                // MountedComponent does not change.
                this.PresentAutoConnectComponent(component);

                result = true;

            }
            else if (component is VeltalixConnectComponent veltalixConnectComponent)
            {

                // Connect components take over MainPage, so a RootComponent mounted before is no
                // longer the target of the patch below.
                Application.Current.MainPage = veltalixConnectComponent.Presenter as Page;

                this.MountedComponent = component;

                result = true;
            }
            else if (component is SignoutComponent signout)
            {

                // Sign-out pages take over MainPage in the same way as connect components.
                Application.Current.MainPage = signout.Presenter as Page;

                this.MountedComponent = component;

                result = true;
            }
            else if (component.IsSubclassOfRawGeneric(typeof(MainPageComponent<,>)))
            {

                // Main page components are mounted by swapping MainPage.
                Application.Current.MainPage = component.Presenter as Page;

                this.MountedComponent = component;

                result = true;

            }            
            else if (component.IsSubclassOfRawGeneric(typeof(ModalPageComponent<,>)))
            {
                //Fix : attenzione evitiamo di aprire piu' volte la stessa modale
                if (this.ComponentsModalStack != null && this.ComponentsModalStack.Any() && this.ComponentsModalStack.Contains(component))
                {

                    // An already-stacked modal page is reported as presented without a second
                    // push.
                    return true;

                }

                // As with web view modals, the push is not awaited and tracking follows
                // immediately.
                Application.Current.MainPage.Navigation.PushModalAsync(component.Presenter as Page);

                if(!this.ComponentsModalStack.Contains(component))
                {
                    this.ComponentsModalStack.Add(component);

                }

                // Success for the modal page branch.
                result = true;

            }

            //reapplying the patch on the current mount if needed
            if (this.MountedComponent is RootComponent rootMounted)
            {

                // Re-raises the patch on whatever root is mounted now, so a child added in this
                // call (tab bar, overlay) does not cover it.
                this.ApplySafeAreaBottomPatch(rootMounted.RootLayout);

            }

            // Callers that queue this call on the main thread do not read this value.
            return result;
        }

        /// <summary>
        /// Presents the tab component.
        /// </summary>
        /// <param name="component">Component.</param>
        protected void PresentTabComponent(Component component)
        {

            // Tab presenters are assumed to be Layouts; the layout is used both inside the queued
            // lambda and by the stack checks below.
            var layout = component.Presenter as Layout;

            // Queued rather than awaited: the property assignments after this block run before the
            // layout is added.
            MainThread.BeginInvokeOnMainThread(() => {

                // Starts the tab one display height below its place, then slides it to 0 over 500
                // ms with CubicOut.
                layout.TranslationY = Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Height;

                // Proportional bounds (0,0,1,1) with All flags make the tab fill the whole tab
                // content area.
                AbsoluteLayout.SetLayoutBounds(layout, new Rectangle(0, 0, 1, 1));

                AbsoluteLayout.SetLayoutFlags(layout, AbsoluteLayoutFlags.All);

                // The layout is kept hidden while it is added and made visible again right
                // afterwards, which keeps it from being drawn at its starting position before it
                // is added. Tabs live in the root's tab content, under the tab bar; an enrolled tab
                // is already there (hidden) and is shown in place, the others are hidden.
                layout.IsVisible = false;

                // Adding only when the layout is missing means re-presenting a tab reuses its
                // existing child instead of duplicating it.
                var tabContent = this.RootComponent.TabContentLayout;
                if (!tabContent.Children.Contains(layout)) tabContent.Children.Add(layout);
                // Opacity 1 for the new tab and 0 for the others; hidden tabs stay in the layout
                // and keep their state.
                foreach (var tab in tabContent.Children) tab.Opacity = tab == layout ? 1 : 0;

                // Visible again once the layout sits in the tab content, ready for the slide-in
                // animation.
                layout.IsVisible = true;

                // The animation is started but not awaited inside the main-thread lambda.
                layout.TranslateTo(0, 0, 500, Easing.CubicOut);



            });

            // Cleared first, so a tab that is not a navigation stack leaves no tab container, and
            // Tabbed pushes then find nothing.
            this.CurrentTabRootLayout = null;

            // Pop and resume logic read this to find the current tab's navigation stack.
            this.CurrentTabComponent = component;

            if (component is INavigationStackComponent)
            {

                // An AbsoluteLayout presenter is itself the container that tabbed pushes are added
                // to.
                if (layout is AbsoluteLayout tabbarLayout)
                {

                    this.CurrentTabRootLayout = tabbarLayout;
                }
                else if (layout is MapContainerPresenter mapContainer)
                {
                    // For map presenters the pushes go into ContainerRoot, when it exists.
                    if (mapContainer.ContainerRoot != null)
                    {

                        // Only this branch sets the container for a map tab.
                        this.CurrentTabRootLayout = mapContainer.ContainerRoot;

                    }
                }

            }

        }

        /// <summary>
        /// Presents the tab bar component.
        /// </summary>
        /// <param name="component">Component.</param>
        protected void PresentTabBarComponent(Component component)
        {

            // Runs synchronously on the caller's thread; the public PresentComponent reaches it
            // through a main-thread lambda.
            var tabbarPresenter = component.Presenter as Layout;

            // The tab bar lives in the root layout, which is also where PresentPanelComponent
            // later searches for a TabBarPresenter.
            var rootLayout = this.RootComponent.RootLayout;

            // Width and position are proportional, but the height is absolute.
            AbsoluteLayout.SetLayoutFlags(tabbarPresenter, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.PositionProportional);

            // Bounds (0,1,1,-1) pin the bar to the bottom edge (y = 1) at full width; a height of
            // -1 is AbsoluteLayout's auto-size, so the bar takes its own height.
            AbsoluteLayout.SetLayoutBounds(tabbarPresenter, new Rectangle(0, 1, 1, -1));

            // Hidden while added and shown right after, so it is not drawn before it has been
            // placed.
            tabbarPresenter.IsVisible = false;

            rootLayout.Children.Add(tabbarPresenter);

            // Shown again once it sits in the root layout.
            tabbarPresenter.IsVisible = true;

        }

        /// <summary>
        /// Pushs the component.
        /// </summary>
        /// <returns><c>true</c>, if component was pushed, <c>false</c> otherwise.</returns>
        /// <param name="component">Component.</param>
        /// <param name="mode">Mode.</param>
        protected bool PushComponent(Component component, PushMode mode)
        {

            // Both values must be found for the push to happen; otherwise false is returned.
            AbsoluteLayout containerLayout = null;

            INavigationStackComponent sourceContent = null;

            if (component is PushableComponent pushable)
            {

                // Records the mode on the component; UnpresentRootComponent and
                // MakeRoomForDeeplinker later act only on FullScreen pushes.
                pushable.PushMode = mode;
            }

            // First choice is the top modal. It is used when it owns a navigation stack and the
            // top page on MainPage's modal stack is a VeltalixContentPage whose PageContainer can
            // take the push.
            if (this.ComponentsModalStack.Any() && this.ComponentsModalStack.Last() is INavigationStackComponent modalNavigation && Application.Current.MainPage.Navigation.ModalStack.Any() && Application.Current.MainPage.Navigation.ModalStack.Last() is VeltalixContentPage modalPage)
            {

                // Pushes inside a modal go into its page container.
                containerLayout = modalPage.PageContainer;

                sourceContent = modalNavigation;
            }

            else if (mode == PushMode.Tabbed)
            {

                // Tabbed pushes need a current tab that owns a navigation stack and has a
                // container. Otherwise both values stay null and the push fails, without trying
                // the mounted component.
                if (this.CurrentTabComponent is INavigationStackComponent tabNavigation && this.CurrentTabRootLayout != null)
                {

                    // Tab pushes go into the container recorded by PresentTabComponent.
                    containerLayout = this.CurrentTabRootLayout;

                    sourceContent = tabNavigation;

                }

            }
            else if (this.MountedComponent is INavigationStackComponent mountedNavigation && this.MountedComponent.Presenter is VeltalixContentPage page)
            {

                // Next choice: the mounted component's own page container, when it keeps a
                // navigation stack.
                containerLayout = page.PageContainer;

                sourceContent = mountedNavigation;

            }
            else
            {

                // Last resort: the root component's layout and its navigation stack.
                containerLayout = this.RootComponent.RootLayout;

                sourceContent = this.RootComponent;


            }


            if (containerLayout != null && sourceContent != null)
            {

                // A component already in the chosen stack is not added again, but the call still
                // returns true.
                if (!sourceContent.NavigationStack.Contains(component))
                {

                    // Pushable presenters are treated as Layouts, and their slide is driven by
                    // TranslationX.
                    var layout = component.Presenter as Layout;

                    var displayWidth = DeviceDisplay.MainDisplayInfo.Width;

                    layout.IsVisible = false;

                    // Starts one display width to the right and slides to 0 over 500 ms. For
                    // example, on a 1080-wide display it enters from x = 1080.
                    layout.TranslationX = displayWidth;

                    AbsoluteLayout.SetLayoutBounds(layout, new Rectangle(0, 0, 1, 1));

                    AbsoluteLayout.SetLayoutFlags(layout, AbsoluteLayoutFlags.All);

                    // Added while hidden, so the first frame does not show the layout at its final
                    // place.
                    containerLayout.Children.Add(layout);

                    layout.IsVisible = true;

                    layout.TranslateTo(0, 0, 500, Easing.CubicOut);

                    // The stack entry is added at once, while the slide animation still runs
                    // unawaited.
                    sourceContent.NavigationStack.Add(component);

                }

                // True means the component is in the chosen stack, whether just added or already
                // there.
                return true;

            }

     
            // No container was found for the mode or for the current state.
            return false;
        }

        /// <summary>
        /// Pops the component.
        /// </summary>
        /// <returns>The component.</returns>
        /// <param name="animated">If set to <c>true</c> animated.</param>
        /// <typeparam name="TComponent">The 1st type parameter.</typeparam>
        public async Task<bool> PopComponent<TComponent>(bool animated = true) where TComponent:Component
        {
            // Builds a TComponent through the factory. The pop only succeeds if that exact
            // instance is held in one of the searched navigation stacks, because Contains compares
            // against the stored components.
            var component = this.ComponentFactory.CreateComponent<TComponent>();

           // Returns whether the component was found and removed.
           return await this.PopComponentInternal(component, animated);
        }

        /// <summary>
        /// Pops the component internal.
        /// </summary>
        /// <returns><c>true</c>, if component was popped, <c>false</c> otherwise.</returns>
        /// <param name="component">Component.</param>
        /// <param name="animated">If set to <c>true</c> animated.</param>
        protected virtual async Task<bool> PopComponentInternal(Component component, bool animated = true)
        {

            // Searches the mounted, root, top modal and current tab stacks in that order; the
            // first one that contains the component is used.
            AbsoluteLayout containerLayout = null;

            INavigationStackComponent sourceContent = null;

            // The mounted component is used only when its presenter is a VeltalixContentPage that
            // has a PageContainer.
            if (this.MountedComponent is INavigationStackComponent mountedNavigation && mountedNavigation.NavigationStack.Contains(component) && this.MountedComponent.Presenter is VeltalixContentPage page)
            {

                containerLayout = page.PageContainer;

                sourceContent = mountedNavigation;

            }

            else if (this.RootComponent is INavigationStackComponent rootNavigation && rootNavigation.NavigationStack.Contains(component))
            {

                // Root stack entries live directly in the root layout.
                containerLayout = this.RootComponent.RootLayout;

                sourceContent = rootNavigation;

            }
            else if (this.ComponentsModalStack.Any() && this.ComponentsModalStack.Last() is INavigationStackComponent modalNavigation && modalNavigation.NavigationStack.Contains(component) && this.ComponentsModalStack.Last().Presenter is VeltalixContentPage modalPage)
            {

                // Both the stack and the page come from the last ComponentsModalStack entry.
                containerLayout = modalPage.PageContainer;

                sourceContent = modalNavigation;

            }
            else if (this.CurrentTabComponent is INavigationStackComponent tabNavigation && tabNavigation.NavigationStack.Contains(component) && this.CurrentTabRootLayout != null)
            {

                // The tab container set by PresentTabComponent; it is null for tabs without a
                // navigation stack.
                containerLayout = this.CurrentTabRootLayout;

                sourceContent = tabNavigation;


            }


            // Contains is checked again because the tab branch can leave both values null.
            if (sourceContent != null && containerLayout != null && sourceContent.NavigationStack.Contains(component))
            {

                var layout = component.Presenter as Layout;

                var displayWidth = DeviceDisplay.MainDisplayInfo.Width;

                // TranslationX is reset to 0 so the slide always starts from the resting place.
                layout.TranslationX = 0;

                if (animated)
                {
                    // Awaits a 500 ms slide off to the right, so the removal below happens only
                    // after the layout has left the screen.
                    await layout.TranslateTo(displayWidth, 0, 500, Easing.SinInOut);
                }
                else
                {
                    layout.TranslationY = displayWidth;
                }

                // The view is removed from its container before the stack entry, and both happen
                // only on this path.
                containerLayout.Children.Remove(layout);

                sourceContent.NavigationStack.Remove(component);

                // True once the view and the stack entry are gone.
                return true;


            }


            // False when no searched stack holds this component.
            return false;
        }

        /// <summary>
        /// Pops to component.
        /// </summary>
        /// <returns>The to component.</returns>
        /// <typeparam name="TComponent">The 1st type parameter.</typeparam>
        public async Task<bool> PopToComponent<TComponent>() where TComponent : Component
        {

            // A factory-made TComponent is used as the target of the pop-to.
            var component = this.ComponentFactory.CreateComponent<TComponent>();

            INavigationStackComponent contentNavigation = null;

            // Only the top modal, or else the current tab, is considered; the mounted component's
            // stack is not searched here.
            if (this.ComponentsModalStack.Any() && this.ComponentsModalStack.Last() is INavigationStackComponent modalNavigation)
            {

                contentNavigation = modalNavigation;

            }
            else if (this.CurrentTabComponent is INavigationStackComponent tabNavigation)
            {

                contentNavigation = tabNavigation;

            }

            if (contentNavigation != null)
            {

                List<Component> componentsToPop = new List<Component>();

                // When the target is the stack owner itself, every entry of its stack is popped.
                if (component is INavigationStackComponent componentNavigation && componentNavigation == contentNavigation && componentNavigation.NavigationStack.Any())
                {

                    try
                    {
                        // An exception while copying leaves the list empty, so the method returns
                        // false below.
                        componentsToPop = componentNavigation.NavigationStack.Cast<Component>().ToList();
                    }
                    catch (System.Exception)
                    {

                    }

                }
                else if (contentNavigation.NavigationStack.Any() && contentNavigation.NavigationStack.Contains(component))
                {

                    // Otherwise only the entries above the target are popped. For example, with
                    // stack [A, B, C, D] and target B, index 1 gives C and D.
                    var startIndex = contentNavigation.NavigationStack.IndexOf(component);

                    var endIndex = contentNavigation.NavigationStack.Count - 1;

                    for(var i = startIndex +1 ; i <= endIndex; i++)
                    {

                        componentsToPop.Add(contentNavigation.NavigationStack[i]);

                    }
                   
                }
                else
                {

                    // False when the target is neither the stack owner nor an entry in the stack.
                    return false;

                }

                if (!componentsToPop.Any())
                {

                    // False when nothing lies above the target, for example when the target is
                    // already the top entry.
                    return false;

                }


                // Loops over all entries but the last. With [C, D], only C is handled here and D
                // is left for the animated pop below.
                for(var i = 0; i <=  componentsToPop.Count -2; i++)
                {

                    var componentToPop = componentsToPop[i];
                    
                    	// These pops are queued on the main thread and not awaited, so they may
                    	// still run while the last pop animates.
                    	MainThread.InvokeOnMainThreadAsync(async () =>
					{

                        //close first to last animation false
                         await this.PopComponentInternal(componentToPop,false);

                            // Unpresent runs after the unanimated pop, whether or not the pop
                            // found the component.
                            componentToPop.Unpresent();
                            
                   });

                }

                      
                    // The last entry is the one on top and visible; popping it with animation
                    // gives the on-screen transition.
                    var lastPopComponent = componentsToPop[componentsToPop.Count -1];

                    //close last to first animation true
                    var res = await this.PopComponentInternal(lastPopComponent, true);

                    // Unpresent is called even when the pop returned false.
                    lastPopComponent.Unpresent();

                    // The result reflects only the last pop.
                    return res;
                

            }



            // No modal and no tab navigation stack to pop within.
            return false;

        }

        /// <summary>
        /// Pops the modal component.
        /// </summary>
        /// <returns>The modal component.</returns>
        public async Task<bool> PopModalComponent()
        {

            // Works only on the top entry of ComponentsModalStack.
            if (this.ComponentsModalStack.Any())
            {

                var modalComponent = this.ComponentsModalStack.Last();

                // Guards against a null entry at the top of the list.
                if (modalComponent == null) { 
                
                    return false;
                
                }

                // True only if the component is still the top of the tracked stack when the pop
                // runs.
                var result = await this.PopModalComponentInternal(modalComponent);

                if(result)
                {

                    // Unpresent follows only a successful pop.
                    modalComponent.Unpresent();     

                }

                return result;

            }

            // Nothing to pop.
            return false;

        }

        /// <summary>
        /// Pops the modal component internal.
        /// </summary>
        /// <returns>The modal component internal.</returns>
        /// <param name="component">Component.</param>
        private async Task<bool> PopModalComponentInternal(Component component)
        {

            // Refuses any component that is not the top of the tracked list, so modals can only be
            // closed from the top down.
            if (this.ComponentsModalStack.Any() && this.ComponentsModalStack.Last() == component)
            {
                // Awaits the MainPage modal pop before the tracking list changes.
                await Application.Current.MainPage.Navigation.PopModalAsync();

                // Removed after the page pop, so the list mirrors the MainPage modal stack again.
                this.ComponentsModalStack.Remove(component);

                //a questo punto del controllo la modale da depushare è al top del componentStack e quindi al top anche dello stack della mainPage
                if(component is INavigationStackComponent modalNavigationComponent)
                {

                    // Each component pushed inside the modal is unpresented, but the modal's stack
                    // list itself is not cleared here.
                    foreach(var c in modalNavigationComponent.NavigationStack)
                    {

                        c.Unpresent();

                    }

                }

                // True once the page is popped and untracked.
                return true;

            }

            // False when the component was not the top of ComponentsModalStack.
            return false;

        }

        /// <summary>
        /// Presents the overlay component.
        /// </summary>
        /// <param name="component">Component.</param>
        protected void PresentOverlayComponent(Component component)
        {

            // The overlay presenter is assumed to be a Layout; the host is resolved at the moment
            // of presenting.
            var layout = component.Presenter as Layout;

            var containerLayout = GetForemostOverlayHost();

            if (containerLayout != null)
            {
                // A first presentation adds the layout; a repeated one only brings it to the
                // front.
                if (!containerLayout.Children.Contains(layout))
                {

                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // All flags with (0,0,1,1) stretch the overlay over the whole host.
                        AbsoluteLayout.SetLayoutFlags(layout, AbsoluteLayoutFlags.All);

                        AbsoluteLayout.SetLayoutBounds(layout, new Rectangle(0, 0, 1, 1));

                        // Hidden while added to the host, then made visible.
                        layout.IsVisible = false;

                        containerLayout.Children.Add(layout);

                        layout.IsVisible = true;

                    });

                }
                else
                {


                    MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // RaiseChild moves the existing layout to the end of the children, so it
                        // draws above its siblings.
                        containerLayout.RaiseChild(layout);

                        layout.IsVisible = true;

                    });


                }
            }
            else
            {
                // No host was found, so the overlay cannot be shown anywhere and the caller gets
                // an exception.
                throw new System.Exception("CURRENT MAIN PAGE IS NOT OVERLAY HOST");
            }


        }

        /// <summary>
        /// Dismisses the overlay component.
        /// </summary>
        /// <param name="component">Component.</param>
        protected void DismissOverlayComponent(Component component)
        {

            // The host is resolved again at dismiss time, so the layout is removed only if it is a
            // child of the host found now.
            var containerLayout = GetForemostOverlayHost();

            var layout = component.Presenter as Layout;

            if (containerLayout != null)
            {

                // The UI change is queued on the main thread and not awaited.
                MainThread.InvokeOnMainThreadAsync(() =>
                {

                    // Hidden first, so the overlay disappears even when it is not a child of this
                    // host.
                    layout.IsVisible = false;

                    if (containerLayout.Children.Contains(layout))
                    {

                        containerLayout.Children.Remove(layout);

                    }

                });

            }

        }

        /// <summary>
        /// Presents the panel component.
        /// </summary>
        /// <param name="component">Component.</param>
        protected void PresentPanelComponent(Component component)
        {

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The root layout hosts the panel, and the tab bar is looked up among its
                // children.
                var layout = this.RootComponent.RootLayout;

                // Null when the root layout holds no TabBarPresenter, for example before a tab bar
                // component is presented.
                var tabbar = layout.Children.Any(child => child is TabBarPresenter) ? layout.Children.First(child => child is TabBarPresenter) as TabBarPresenter : null;


                     var panelContent =  component as FormsPanelContent;

                    // Non-FormsPanelContent panels return without mounting.
                    if (panelContent == null)
                    {
                        return;
                    }

                // Mount gets the root layout, the tab bar (or null) and the current patch view,
                // which stays null until ApplySafeAreaBottomPatch has created it.
                panelContent.Mount(layout, tabbar,this.SafeAreaBottomPatch);

              
            });

        }

        /// <summary>
        /// Dismisses the panel component.
        /// </summary>
        /// <param name="component">Component.</param>
        protected void DismissPanelComponent(Component component)
        {

            // Panel components that are not FormsPanelContent were never mounted, so there is
            // nothing to remove for them.
            var panelContent = component as FormsPanelContent;

            if (panelContent == null)
            {
                return;
            }

            // The views are read on the calling thread and removed later in the queued lambda.
            var layout = component.Presenter as Layout;

            var container = panelContent.PanelContainer;

            var backdrop = panelContent.Backdrop;

            var collapsed = panelContent.CollapsedView as View;

            var rootLayout = this.RootComponent.RootLayout;

            // The presenter is hidden at once, before the queued removals run.
            layout.IsVisible = false;

            MainThread.BeginInvokeOnMainThread(() => {

                // Each piece is hidden, then removed only if the root layout still holds it, so
                // missing pieces are skipped.
                if (backdrop != null)
                {

                    backdrop.IsVisible = false;

                    if (rootLayout.Children.Contains(backdrop))
                    {

                        rootLayout.Children.Remove(backdrop);
                    }

                }

                // The panel container is removed the same way.
                if (container != null)
                {

                    container.IsVisible = false;

                    if (rootLayout.Children.Contains(container))
                    {
                        rootLayout.Children.Remove(container);

                    }


                }

                // The collapsed view is handled like the backdrop and the container.
                if (collapsed != null)
                {

                    collapsed.IsVisible = false;

                    if (rootLayout.Children.Contains(collapsed))
                    {

                        rootLayout.Children.Remove(collapsed);

                    }

                }

                // The presenter itself is removed last.
                if (rootLayout.Children.Contains(layout) == true)
                {

                    rootLayout.Children.Remove(layout);

                }

            });

        }


        /// <summary>
        /// Presents the component internal.
        /// </summary>
        /// <returns>The component internal.</returns>
        /// <param name="component">Component.</param>
        /// <typeparam name="TState">The 1st type parameter.</typeparam>
        /// <typeparam name="TResult">The 2nd type parameter.</typeparam>
        protected async Task<TResult> PresentComponentInternal<TState, TResult>(RoutableComponent<TState,TResult> component)
        {

            // Called through reflection from the public present and push methods. Taggable
            // components record a page view before presenting.
            if (component is Taggable taggableComponent)
            {

                this.Tagger.TagPageView(component);

            }

            // Completes when the component produces its result; the awaited value is what the
            // public methods return.
            return await component.Present();

        }

        #region Safe area bottom patch

        /// <summary>
        /// Applys the safe area bottom patch.
        /// </summary>
        /// <param name="rootLayout">Root layout.</param>
        private void ApplySafeAreaBottomPatch(AbsoluteLayout rootLayout)
        {
            // Does nothing without an insets provider or a layout to patch.
            if (this.SafeAreaInsetsInfo != null && rootLayout != null)
            {


                // Insets are read again on each call, but they only decide the patch height when
                // the patch is first built.
                var insets = this.SafeAreaInsetsInfo.GetSafeAreaInsetsInfo();

                // Only screens with a bottom inset get a patch.
                if (insets.Bottom > 0)
                {

                    if (this.SafeAreaBottomPatch == null)
                    {

                        // Built once and shared between root layouts. For example, a bottom inset
                        // of 34 gives a white box 36 high.
                        this.SafeAreaBottomPatch = new BoxView() { HorizontalOptions = LayoutOptions.FillAndExpand, Color = Color.White, HeightRequest = insets.Bottom + 2 };

                        // The subclass decides whether the patch is moved down by the inset; this
                        // happens once, at creation.
                        if (this.MustTranslateSafeAreaPatch())
                        {

                            this.SafeAreaBottomPatch.TranslationY = insets.Bottom;

                        }

                    }

                    if (!rootLayout.Children.Contains(this.SafeAreaBottomPatch))
                    {

                        // Bounds (0,1,1,-1) pin the patch to the bottom at full width, with its
                        // height taken from HeightRequest.
                        AbsoluteLayout.SetLayoutBounds(this.SafeAreaBottomPatch, new Rectangle(0, 1, 1, -1));

                        AbsoluteLayout.SetLayoutFlags(this.SafeAreaBottomPatch, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

                        // Added as the last child, so it is drawn above everything already in the
                        // root layout.
                        rootLayout.Children.Add(this.SafeAreaBottomPatch);


                    }
                    else
                    {

                        // Already present, so it is moved back to the top above children added
                        // since.
                        rootLayout.RaiseChild(this.SafeAreaBottomPatch);

                    }

                }

            }
        }

     

        #endregion

        #region Utilities

        /// <summary>
        /// Gets the push mode.
        /// </summary>
        /// <returns>The push mode.</returns>
        private PushMode GetPushMode()
        {
            // Both a tab bar and a current tab are needed for tab-scoped pushes.
            if (this.TabBarComponent != null && this.CurrentTabComponent != null)
            {
                return PushMode.Tabbed;

            }

            // Without them, pushes cover the mounted content.
            return PushMode.FullScreen;


        }

        /// <summary>
        /// Tries to get OverlayHost from Component instance
        /// </summary>
        private AbsoluteLayout TryAndGetOverlayHost(Component component)
        {

            // Tries the component itself, then its presenter, then MainPage, and returns the first
            // OverlayContainer found.
            if (component == null)
            {

                return null;

            }

            var overlayHost = component as OverlayHost;

            if (overlayHost != null && overlayHost.OverlayContainer != null)
            {

                // The component itself is an overlay host with a container.
                return overlayHost.OverlayContainer;

            }

            overlayHost = component.Presenter as OverlayHost;

            if (overlayHost != null && overlayHost.OverlayContainer != null)
            {

                // Its presenter is an overlay host with a container.
                return overlayHost.OverlayContainer;

            }

            overlayHost = Application.Current.MainPage as OverlayHost;

            if (overlayHost != null)
            {

                // In the MainPage fallback the container is returned even when it is null.
                return overlayHost.OverlayContainer;

            }

            return null;
        }

        /// <summary>
        /// Get the current foremost OverlayHost : The outermost or topmost overlay container
        /// </summary>
        protected AbsoluteLayout GetForemostOverlayHost() { 
        
            // Resolves the host in three stages: the top modal, then the most recently added panel
            // or root-stack entry, then the mounted component.
            AbsoluteLayout host = null;

            var hostFound = false;

            if(this.ComponentsModalStack.Any())
            {

                // The top modal wins whenever one of its fallbacks yields a container.
                host = TryAndGetOverlayHost(this.ComponentsModalStack.Last());

                if(host != null)
                {
                    hostFound = true;

                }
            }

            if(!hostFound && this.MountedComponent is RootComponent root)
            {
                //the outermost ovar layout  , the more external layout containing the mounded component
                int rootPanelIndex = -1;

                int navigationStackIndex = -1;

                // Finds the topmost panel's position among the root layout's children; -1 means no
                // panel is shown there.
                if(this.RootPanels != null && this.RootPanels.Any() && this.RootPanels.Last() is FormsPanelContent panel)
                {

                    var panelView = panel.PanelContainer as View;

                    if(panelView != null && root.RootLayout.Children.Contains(panelView))
                    {
                        rootPanelIndex = root.RootLayout.Children.IndexOf(panelView);

                    }

                }

                AbsoluteLayout navigationStackHost = null;

             
                // Finds the position of the root stack's top entry, when that entry's presenter is
                // an overlay host.
                if(root is INavigationStackComponent rootNav && rootNav.NavigationStack != null && rootNav.NavigationStack.Any() &&  rootNav.NavigationStack.Last().Presenter is OverlayHost navigationStackOverlayHost)
                {

                    var overlayhostView = rootNav.NavigationStack.Last().Presenter as View;

                    if(root.RootLayout.Children.Contains(overlayhostView))
                    {

                        navigationStackIndex = root.RootLayout.Children.IndexOf(overlayhostView);


                    }

                    // This is the container that overlays would use if the stack entry is above
                    // the panel.
                    navigationStackHost = this.TryAndGetOverlayHost(rootNav.NavigationStack.Last());

                }

               

                // At least a panel, or a stack entry with a usable container, must be present in
                // the root layout.
                if (rootPanelIndex != -1 || (navigationStackIndex != -1 && navigationStackHost != null))
                {

                    // A higher child index means the view was added later and draws on top. For
                    // example, panel at 5 and stack entry at 3 gives the root layout; panel -1 and
                    // entry 4 gives the entry's host.
                    host = rootPanelIndex > navigationStackIndex ? root.RootLayout : navigationStackHost;

                    hostFound = true;

                }

            }

            if(!hostFound && this.MountedComponent != null)
            {

                // The mounted component's top stack entry is preferred, so overlays land over
                // pushed content.
                if(this.MountedComponent is INavigationStackComponent mountedNav && mountedNav.NavigationStack != null && mountedNav.NavigationStack.Any())
                {
                    host = this.TryAndGetOverlayHost(mountedNav.NavigationStack.Last());


                }
                else
                {

                    // With no stack entries, the mounted component or its presenter, or finally
                    // MainPage, supplies the host.
                    host = this.TryAndGetOverlayHost(this.MountedComponent);

                }

            }

               // May be null, which makes PresentOverlayComponent throw and
               // DismissOverlayComponent do nothing.
               return host;
        
        }

        private void RemoveAutoConnectComponent(Component component)
        {

            View presenter;

            // Non-View presenters are ignored.
            if((presenter = component.Presenter as View) != null)
            {

                AbsoluteLayout targetContainer = null;

                if (this.MountedComponent != null)
                {
                    // The root layout is used only when it actually contains the view.
                    if (this.MountedComponent is RootComponent rootComponent && rootComponent.RootLayout != null && rootComponent.RootLayout.Children.Contains(presenter))
                    {

                        targetContainer = rootComponent.RootLayout;

                    }
                    else if (this.MountedComponent.Presenter is AutoConnectPresenter mountedAutoPresenter && mountedAutoPresenter.AutoLayout != null)
                    {

                        // Otherwise the mounted page's AutoLayout is used, again only when it
                        // contains the view.
                        if (mountedAutoPresenter.AutoLayout.Children.Contains(presenter))
                        {

                            targetContainer = mountedAutoPresenter.AutoLayout;

                        }


                    }


                }
                else if (Application.Current.MainPage != null)
                {

                    // With nothing mounted, MainPage is checked directly.
                    if (Application.Current.MainPage is AutoConnectPresenter autoConnectPresenter && autoConnectPresenter.AutoLayout != null && autoConnectPresenter.AutoLayout.Children.Contains(presenter))
                    {

                        targetContainer = autoConnectPresenter.AutoLayout;

                    }


                }

                // The view is removed only from a container that was found to hold it.
                if (targetContainer != null)
                {

                    targetContainer.Children.Remove(presenter);
                }


            }


        }


        private void PresentAutoConnectComponent(Component component)
        {

            View initializationView;

            if ((initializationView = component.Presenter as View) != null)
            {

                // The view stays invisible and ignores touches, so it never blocks the content
                // over it.
                initializationView.InputTransparent = true;

                initializationView.Opacity = 0;

                AbsoluteLayout.SetLayoutFlags(initializationView,  AbsoluteLayoutFlags.All);

                // Proportional bounds centre a box half the width and 30% of the height of its
                // container.
                AbsoluteLayout.SetLayoutBounds(initializationView, new Rectangle(0.5,0.5,.5,.3));

                AbsoluteLayout targetContainer = null;

                if (this.MountedComponent != null)
                {
                    if (this.MountedComponent is RootComponent rootComponent)
                    {

                        // A mounted root always receives the view in its root layout.
                        targetContainer = rootComponent.RootLayout;

                    }
                    else if (this.MountedComponent.Presenter is AutoConnectPresenter mountedAutoPresenter && mountedAutoPresenter.AutoLayout != null)
                    {

                        // Other mounted pages must expose an AutoConnectPresenter with an
                        // AutoLayout.
                        targetContainer = mountedAutoPresenter.AutoLayout;

                    }


                }
                else if (Application.Current.MainPage != null)
                {

                    // With nothing mounted, MainPage must itself be an AutoConnectPresenter.
                    if (Application.Current.MainPage is AutoConnectPresenter autoConnectPresenter && autoConnectPresenter.AutoLayout != null)
                    {

                        targetContainer = autoConnectPresenter.AutoLayout;

                    }


                }

                if(targetContainer != null)
                {

                    targetContainer.Children.Add(initializationView);

                    // Lowered to the first child position, so it sits behind all other children.
                    targetContainer.LowerChild(initializationView);

                }
                else
                {

                    // No container could take the view, so presenting fails with an exception.
                    throw new AutoConnectPresenterNotFoundException();

                }


            }

           
        }

        #endregion
    }
}
