/*
 * Root component that creates a RootPage as its presenter and gives the base RootComponent that
 * page, its tab content layout and its root container; configuration and initialization finish at
 * once.
 */
namespace TalvoTia.Vue
{
    using System.Threading.Tasks;
    using Veltalix.Forms;
    using TalvoTia.Ux;
    using VueSharp;
    using Xamarin.Forms;

    public class TalvoTiaRootComponent : RootComponent
    {
        private Router Router { get; }

        private RootPage RootPage => this.Presenter as RootPage;

        public override Page ContainerPage => this.Presenter as RootPage;

        /// <summary>
        /// If the presenter is not a RootPage, the as-casts make ContainerPage, TabContentLayout
        /// and RootLayout all null instead of throwing.
        /// </summary>
        public override AbsoluteLayout TabContentLayout => (this.Presenter as RootPage)?.TabContent;

        public override AbsoluteLayout RootLayout => (this.Presenter as RootPage)?.RootContainer;

        public TalvoTiaRootComponent(Router router)
        {
            this.Router = router;
        }

        protected override Presenter CreatePresenter()
        {
            return new RootPage();
        }

        protected override Task Configure(bool state)
        {
            return Task.CompletedTask;
        }

        protected override Task Initialize(bool state)
        {
            return Task.CompletedTask;
        }
    }
}
