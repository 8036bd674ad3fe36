/*
 * Component for a UI kit page whose test-push action presents TestPushableComponent; its
 * configure, initialize and present steps complete at once.
 */
namespace TalvoTia.Vue
{
    using System;
    using System.Threading.Tasks;
    using Veltalix.Forms;
    using TalvoTia.Ux;
    using VueSharp;
    using Xamarin.Forms;

    public class UiKitComponent : MainPageComponent<bool, bool>
    {
        private Router Router { get; set; }

        public UiKitComponent(Router router)
        {
            Router = router;
        }

        protected override Task Configure(bool state)
        {
            return Task.CompletedTask;
        }

        protected override Presenter CreatePresenter()
        {
            var page = new UiKitPage();
            // The handler is attached when the page is created, so each presenter built here is
            // linked to this component's OnTestPushTapped.
            page.OnTestPushTapped += this.OnTestPushTapped;
            return page;
        }

        protected override Task Initialize(bool state)
        {
            return Task.CompletedTask;
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        public async void OnTestPushTapped()
        {
            var result = await this.Router.PresentComponent<TestPushableComponent, bool, bool>(true);
        }
    }
}
