/*
 * Runs the router on Xamarin.Forms without a device. A stub platform runs main-thread work inline,
 * and the constructor installs it, creates an Application and presents the root component before
 * each test. Every routed family has a minimal subclass here. The factory returns one instance per
 * type, so a test can get the exact component the router made by asking the factory again. The
 * tests check where each family ends up: full-screen pages on the root's stack and layout, pages
 * on the current tab's stack, modals on the modal stack, and overlays and panels as children of
 * the root layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.ViewModel;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace TalvoTia.Tests
{
    /// <summary>
    /// The first commit's VeltalixRouter, with components of each family it routes.
    /// </summary>
    [Collection("Xamarin.Forms application")]
    public class VeltalixRouterTests
    {
        /// <summary>
        /// Runs main-thread work at once and ends animations at once.
        /// </summary>
        private class InlinePlatform : IPlatformServices
        {
            private class DoneTicker : Ticker
            {
                /// <summary>
                /// Reports system timing as off, and the timer hooks do nothing, so no tick loop is
                /// ever started.
                /// </summary>
                public override bool SystemEnabled => false;
                protected override void EnableTimer() { }
                protected override void DisableTimer() { }
            }

            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new DoneTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// The hashes return their input unchanged.
            /// </summary>
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) { }
            public void StartTimer(TimeSpan interval, Func<bool> callback) { }
            public void QuitApplication() { }
            /// <summary>
            /// Every view measures 40 by 20, so layout runs without native renderers.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(40, 20));
        }

        private class NoSystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Registered before new Application() in the constructor, because creating an
            /// Application reads system resources through DependencyService.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class Root : RootComponent, INavigationStackComponent
        {
            /// <summary>
            /// Null until the presenter exists, which is why RootLayout uses a null-conditional.
            /// </summary>
            private ContentPage Page => Presenter as ContentPage;
            public override Page ContainerPage => Page;
            public override AbsoluteLayout RootLayout => Page?.Content as AbsoluteLayout;
            /// <summary>
            /// Tab content goes into the same layout as everything else on the root.
            /// </summary>
            public override AbsoluteLayout TabContentLayout => RootLayout;
            public List<Component> NavigationStack { get; set; } = new List<Component>();
            protected override VueSharp.Presenter CreatePresenter() => new RootPage();
            protected override Task Initialize(bool state) => Task.CompletedTask;
            protected override Task Configure(bool state) => Task.CompletedTask;
        }

        private class RootPage : ContentPage, VueSharp.Presenter
        {
            /// <summary>
            /// Gives the root page the AbsoluteLayout that RootLayout returns.
            /// </summary>
            public RootPage() => Content = new AbsoluteLayout();
        }

        private class View : AbsoluteLayout, VueSharp.Presenter
        {
        }

        private class Tab : TabComponent<bool>, INavigationStackComponent
        {
            public List<Component> NavigationStack { get; set; } = new List<Component>();
            protected override VueSharp.Presenter CreatePresenter() => new View();
            protected override Task Initialize(bool state) => Task.CompletedTask;
            protected override Task Configure(bool state) => Task.CompletedTask;
        }

        private class Bar : TabBarComponent
        {
            /// <summary>
            /// Declares one item, "Tab".
            /// </summary>
            protected override Task<TabBarDefinition> CreateTabBar() =>
                Task.FromResult(new TabBarDefinition { Items = new List<TabBarItem> { new TabBarItem { Id = "Tab" } } });
        }

        private class Pushed : PushableComponent<bool, bool>
        {
            public override void OnBackTapped() { }
            public override void PushedAgain() { }
            protected override VueSharp.Presenter CreatePresenter() => new View();
            protected override Task Initialize(bool state) => Task.CompletedTask;
            protected override Task PresentInternal() => Task.CompletedTask;
        }

        /// <summary>
        /// Separate types so the factory keeps a separate instance of each page.
        /// </summary>
        private class PageA : Pushed { }

        private class PageB : Pushed { }

        private class PageC : Pushed { }

        private class Modal : ModalPageComponent<bool, bool>
        {
            protected override VueSharp.Presenter CreatePresenter() => new RootPage();
            protected override Task Initialize(bool state) => Task.CompletedTask;
            protected override Task Configure(bool state) => Task.CompletedTask;
            protected override Task PresentInternal() => Task.CompletedTask;
        }

        private class Overlay : OverlayComponent<bool, bool>
        {
            public override Xamarin.Forms.View Backdrop => null;
            /// <summary>
            /// Completes the presentation with true, which is what the awaited PresentComponent
            /// task then returns.
            /// </summary>
            public void Close() => CompletionSource.TrySetResult(true);
            protected override VueSharp.Presenter CreatePresenter() => new View();
            protected override Task Initialize(bool state) => Task.CompletedTask;
            protected override Task Configure(bool state) => Task.CompletedTask;
            protected override Task PresentInternal() => Task.CompletedTask;
        }

        private class Panel : PanelContentComponent<bool, bool>
        {
            public void Close() => CompletionSource.TrySetResult(true);
            protected override PanelConfiguration CreatePanelConfiguration() => new PanelConfiguration(null, null, false, false);
            protected override VueSharp.Presenter CreatePanelContentPresenter() => new View();
            protected override bool IsDraggableHitRegion(Point hitPoint) => false;
            protected override Task Initialize(bool state) => Task.CompletedTask;
            protected override Task PresentInternal() => Task.CompletedTask;
        }

        private class Components : ComponentFactory
        {
            private Dictionary<Type, Component> Made { get; } = new Dictionary<Type, Component>();
            public C CreateComponent<C>() where C : Component => (C)CreateComponent(typeof(C));
            public SC CreateSubcomponent<SC>() where SC : Subcomponent => throw new NotSupportedException();
            /// <summary>
            /// Caches per type, so every request for a type gets the same instance. The true
            /// argument also accepts non-public constructors.
            /// </summary>
            public Component CreateComponent(Type componentType) =>
                Made.TryGetValue(componentType, out var made) ? made : Made[componentType] = (Component)Activator.CreateInstance(componentType, true);
            public Component CreateComponent(string componentTypeName) => throw new NotSupportedException();
            public void DisposeComponent(Component component) => component.Dispose();
        }

        private class NoTranslations : Veltalix.Provider.Core.CatalogProvider
        {
            /// <summary>
            /// An empty catalog, so no text is translated.
            /// </summary>
            public Task<NGettext.ICatalog> GetLocalCatalog() => Task.FromResult<NGettext.ICatalog>(new NGettext.Catalog());
        }

        private class Router : VeltalixRouter
        {
            public Router(ComponentFactory factory) : base(factory, new NoTranslations(), null, null) { }
            /// <summary>
            /// Taken from the factory, so Made&lt;Root&gt;() returns the root the router presented.
            /// </summary>
            protected override RootComponent RootComponent => ComponentFactory.CreateComponent<Root>();
            protected override bool MustTranslateSafeAreaPatch() => false;
        }

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test starts with an
        /// empty cache and a fresh router.
        /// </summary>
        private readonly Components factory = new Components();
        private readonly Router router;

        public VeltalixRouterTests()
        {
            // Device and Application are static, which is why this class shares a collection with
            // the app-level tests.
            Device.PlatformServices = new InlinePlatform();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new NoSystemResources());
            _ = new Application();
            router = new Router(factory);
            // The presentation task is discarded. The root's page and layout are in place by the
            // time the tests start.
            _ = router.PresentComponent<Root, bool, bool>(true);
        }

        private T Made<T>() where T : Component => factory.CreateComponent<T>();

        private AbsoluteLayout RootLayout => Made<Root>().RootLayout;

        [Fact]
        public async Task FullScreenPushesStackOnTheRootAndPopRemovesThem()
        {
            _ = router.PushFullScreenComponent<PageA, bool, bool>(true);
            _ = router.PushFullScreenComponent<PageB, bool, bool>(true);

            Assert.Same(Made<Root>().ContainerPage, Application.Current.MainPage);
            // Full-screen pushes go onto the root's stack in push order, and the top page's view
            // is added to the root layout.
            Assert.Equal(new Component[] { Made<PageA>(), Made<PageB>() }, Made<Root>().NavigationStack);
            Assert.Contains((Xamarin.Forms.View)Made<PageB>().Presenter, RootLayout.Children);

            Assert.True(await router.PopComponent<PageB>(false));
            // PageB is already off the stack, so the second pop reports false.
            Assert.False(await router.PopComponent<PageB>(false));
            Assert.Equal(new Component[] { Made<PageA>() }, Made<Root>().NavigationStack);
        }

        [Fact]
        public async Task PagesGoOnTheCurrentTabAndPopToKeepsTheTarget()
        {
            // The tab bar is presented first, with an empty qualification, before the tab and its
            // pages.
            _ = router.PresentComponent<Bar, TabBarQualification, bool>(new TabBarQualification(new List<TabBarItemQualification>()));
            _ = router.PresentComponent<Tab, bool, bool>(true);
            _ = router.PresentComponent<PageA, bool, bool>(true);
            _ = router.PresentComponent<PageB, bool, bool>(true);
            _ = router.PresentComponent<PageC, bool, bool>(true);

            Assert.Equal(new Component[] { Made<PageA>(), Made<PageB>(), Made<PageC>() }, Made<Tab>().NavigationStack);
            // The cast to the non-generic base exposes PushMode, which records that the page was
            // pushed onto a tab.
            Assert.Equal(PushMode.Tabbed, ((VueSharp.PushableComponent)Made<PageC>()).PushMode);

            // PopToComponent keeps the target on the stack. Popping to the tab itself leaves its
            // stack empty.
            Assert.True(await router.PopToComponent<PageA>());
            Assert.Equal(new Component[] { Made<PageA>() }, Made<Tab>().NavigationStack);
            Assert.True(await router.PopToComponent<Tab>());
            Assert.Empty(Made<Tab>().NavigationStack);
        }

        [Fact]
        public async Task OnlyTheTopModalIsPoppedAndItsPresentationEnds()
        {
            var shown = router.PresentComponent<Modal, bool, bool>(true);
            // Yields once before reading the modal stack.
            await Task.Yield();

            Assert.Single(Application.Current.MainPage.Navigation.ModalStack);
            Assert.True(await router.PopModalComponent());
            // After the modal is popped, its presentation task finishes with false.
            Assert.False(await shown);
            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
            // With no modal left, popping reports false.
            Assert.False(await router.PopModalComponent());
        }

        [Fact]
        public async Task OverlaysAndPanelsAreShownOverTheRootUntilTheirResult()
        {
            var overlay = router.PresentComponent<Overlay, bool, bool>(true);
            var panel = router.PresentComponent<Panel, bool, bool>(true);
            var overlayView = (Xamarin.Forms.View)Made<Overlay>().Presenter;
            // The panel's view is wrapped in a separate container, and that container is what the
            // root layout receives.
            var panelContainer = Made<Panel>().PanelContainer;

            Assert.Contains(overlayView, RootLayout.Children);
            Assert.Contains(panelContainer, RootLayout.Children);
            Assert.Same(Made<Panel>().Presenter, panelContainer.Content);

            // One at a time: with no main loop here, two results handled at once would change the
            // root's children from two threads.
            Made<Overlay>().Close();
            Assert.True(await overlay);
            Made<Panel>().Close();
            Assert.True(await panel);

            // Once its result is set, each component's view is removed from the root layout.
            Assert.DoesNotContain(overlayView, RootLayout.Children);
            Assert.DoesNotContain(panelContainer, RootLayout.Children);
        }
    }
}
